/*
 * The services the launcher builds at startup: server status against the stand-in game-server
 * port, profile switching and the settings panel's save, launching a stand-in Game.exe, the self-update warning
 * and the startup log.
 */
using System.Diagnostics;
using System.Net;
using CynoRa.Core;
using CynoRa.Core.Interfaces;
using CynoRa.Core.Models;
using CynoRa.Core.Services;
using CynoRa.ViewModels;
using LauncherServer;
using Velopack;

namespace CynoRa.Core.Tests;

/// <summary>
/// Shares a collection with the other tests that set LauncherConfig.CustomConfigPath, so they
/// never run at the same time.
/// </summary>
[Collection(nameof(LauncherConfig))]
public sealed class ServicesTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own temporary folder, and Dispose deletes it with all its
    /// contents, so the config file, Bin64 and the startup log written below do not carry over to
    /// the next test.
    /// </summary>
    private readonly DirectoryInfo _work = Directory.CreateTempSubdirectory("cynora-services-");

    public void Dispose() => _work.Delete(recursive: true);

    [Fact]
    public async Task StatusIsOnlineAgainstListenerOfflineWithoutAndMonitorRaisesChanges()
    {
        // Port 0 asks the system for a free port, and reading LocalEndpoint back gives the real
        // number that the checks below dial.
        var listener = GameServerPort.Listen(0);
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        using var service = new ServerStatusService();
        // Before any check has run, LastStatus already reports offline.
        Assert.False(service.LastStatus.IsOnline);

        // The latency is only required to be non-negative, because a loopback connect can finish
        // in under a millisecond and round to 0.
        var online = await service.CheckAsync("127.0.0.1", port, TimeSpan.FromSeconds(3), CancellationToken.None);
        Assert.True(online.IsOnline);
        Assert.True(online.LatencyMs >= 0);

        // TrySetResult keeps the first status and ignores later monitor ticks, where SetResult
        // would throw on the second event.
        var changed = new TaskCompletionSource<ServerStatusInfo>();
        service.StatusChanged += (_, status) => changed.TrySetResult(status);
        service.StartMonitoring("127.0.0.1", port, TimeSpan.FromSeconds(1));
        var first = await changed.Task.WaitAsync(TimeSpan.FromSeconds(5));
        Assert.True(first.IsOnline);
        // Assert.Same shows that the object passed to StatusChanged is the same instance stored as
        // LastStatus.
        Assert.Same(first, service.LastStatus);
        // A new monitor replaces the old one: nothing more comes from the online port.
        var later = new List<bool>();
        // This lock pairs with the one around the assert below, so the list is never read while a
        // handler is adding to it.
        service.StatusChanged += (_, status) => { lock (later) later.Add(status.IsOnline); };
        // Nothing normally listens on loopback port 1, so this monitor should report only offline;
        // the 1.5 s wait leaves room for a tick at the 1 s interval.
        service.StartMonitoring("127.0.0.1", 1, TimeSpan.FromSeconds(1));
        await Task.Delay(1500);
        service.StopMonitoring();
        lock (later) Assert.DoesNotContain(true, later);

        // Once the listener is stopped, the same host and port that were online must now check
        // offline.
        listener.Stop();
        var offline = await service.CheckAsync("127.0.0.1", port, TimeSpan.FromSeconds(3), CancellationToken.None);
        Assert.False(offline.IsOnline);
    }

    [Fact]
    public void SwitchOrActiveEditAppliesSavesAndRaisesEvent()
    {
        // Pointing CustomConfigPath into the temp folder makes saves land there, and the finally
        // block resets it to null so other tests in the collection are unaffected.
        LauncherConfig.CustomConfigPath = Path.Combine(_work.FullName, "launcher.config.json");
        try
        {
            var config = new LauncherConfig();
            var manager = new EnvironmentManager(config);
            EnvironmentProfile? raised = null;
            manager.ActiveProfileChanged += (_, profile) => raised = profile;

            // Switching to the profile with id "vps" makes it active, raises the event with it,
            // copies its BaseUrl and ServerHost into the config and writes the file.
            manager.SwitchProfile("vps");

            Assert.Equal("vps", manager.ActiveProfile.Id);
            Assert.Same(manager.ActiveProfile, raised);
            Assert.Equal((raised!.BaseUrl, raised.ServerHost), (config.BaseUrl, config.ServerHost));
            // Reloading from disk shows that the switch was saved and not only applied in memory.
            var saved = LauncherConfig.Load(LauncherConfig.CustomConfigPath);
            Assert.Equal(("vps", raised.ApiBaseUrl), (saved.ActiveProfileId, saved.ApiBaseUrl));

            // Editing an inactive profile announces nothing; editing the active one moves the config.
            raised = null;
            manager.UpdateProfile(manager.Profiles[0]);
            Assert.Null(raised);
            var edited = EnvironmentProfile.CreateVpsPreset("127.0.0.1");
            edited.ServerPort = 6000;
            manager.UpdateProfile(edited);
            Assert.Same(edited, raised);
            Assert.Equal(("127.0.0.1", 6000), (config.ServerHost, config.ServerPort));
        }
        finally
        {
            LauncherConfig.CustomConfigPath = null;
        }
    }

    [Fact]
    public void SettingsSaveRejectsEndpointsTheStartRejectsAndMovesTheActiveProfile()
    {
        LauncherConfig.CustomConfigPath = Path.Combine(_work.FullName, "launcher.config.json");
        try
        {
            var config = new LauncherConfig { InstallRoot = Path.Combine(_work.FullName, "Game") };
            var manager = new EnvironmentManager(config);
            EnvironmentProfile? raised = null;
            manager.ActiveProfileChanged += (_, profile) => raised = profile;
            string? toast = null;
            // The settings view model gets a callback that does nothing and a toast sink, which
            // captures the text shown after a save that succeeds.
            var settings = new SettingsViewModel(manager, config, () => Task.CompletedTask, text => toast = text);

            // A URL without a scheme is refused, and the status message starts with the HTTPS
            // error.
            settings.BaseUrl = "localhost:8080";
            settings.SaveCommand.Execute(null);
            Assert.StartsWith("URL tải cần HTTPS", settings.StatusMessage);
            // An https URL on another host is refused as not sharing an origin.
            settings.BaseUrl = "https://other.example";
            settings.SaveCommand.Execute(null);
            Assert.Contains("không cùng origin", settings.StatusMessage);
            // After both refusals, neither the active profile nor the config has moved off
            // LocalDev's BaseUrl, and no config file has been written.
            Assert.Equal((EnvironmentProfile.LocalDev.BaseUrl, EnvironmentProfile.LocalDev.BaseUrl),
                (manager.ActiveProfile.BaseUrl, config.BaseUrl));
            Assert.False(File.Exists(LauncherConfig.CustomConfigPath));

            // With a valid URL back in place and only the port changed to 6000, the save succeeds:
            // the status is cleared, the toast is set, the event carries 6000 and the file on disk
            // holds 6000.
            settings.BaseUrl = EnvironmentProfile.LocalDev.BaseUrl;
            settings.ServerPort = 6000;
            settings.SaveCommand.Execute(null);
            Assert.Equal(("", "Đã lưu cài đặt."), (settings.StatusMessage, toast));
            Assert.Equal(6000, raised!.ServerPort);
            Assert.Equal(6000, LauncherConfig.Load(LauncherConfig.CustomConfigPath).ServerPort);
        }
        finally
        {
            LauncherConfig.CustomConfigPath = null;
        }
    }

    [Fact]
    public async Task GameRunsInBin64AndExitCodeIsReported()
    {
        var bin = Directory.CreateDirectory(Path.Combine(_work.FullName, "Bin64"));
        var exe = Path.Combine(bin.FullName, "Game.exe");
        // Game.exe is a shell script that writes its working directory to cwd.txt, runs for half a
        // second so IsRunning can be seen as true, and exits with code 3.
        File.WriteAllText(exe, "#!/bin/sh\npwd > cwd.txt\nsleep 0.5\nexit 3\n");
        // The script needs its execute bit to start, and SetUnixFileMode works only on Unix, so
        // this test needs a Unix host.
        File.SetUnixFileMode(exe, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        var launcher = new GameProcessLauncher(() => _work.FullName);
        var exited = new TaskCompletionSource<GameProcessExitedEventArgs>();
        launcher.GameExited += (_, e) => exited.TrySetResult(e);

        // The fourth argument, Bin64, is the working folder, as the contents of cwd.txt confirm
        // below.
        launcher.Launch(_work.FullName, "Bin64/Game.exe", "", "Bin64");
        Assert.True(launcher.IsRunning);

        // The 10 s bound makes a missed GameExited fail the test instead of hanging it.
        var result = await exited.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal(3, result.ExitCode);
        // RanFor is above zero because the script sleeps for 0.5 s before it exits.
        Assert.True(result.RanFor > TimeSpan.Zero);
        Assert.Equal(bin.FullName, File.ReadAllText(Path.Combine(bin.FullName, "cwd.txt")).Trim());
        Assert.False(launcher.IsRunning);

        // A game this launcher did not start, as under --verify, still counts when it runs from the root.
        var other = Path.Combine(bin.FullName, "Game");
        // A copy of /bin/sleep named Game inside Bin64 gives a process under the root that this
        // launcher never started.
        File.Copy("/bin/sleep", other);
        using var running = Process.Start(other, "10");
        // A fresh launcher that holds no process of its own reports true; the finally block kills
        // the sleep so it does not outlive the test.
        try { Assert.True(new GameProcessLauncher(() => _work.FullName).IsRunning); }
        finally { running.Kill(); running.WaitForExit(); }
    }

    [Fact]
    public async Task SelfUpdateWarnsWhenNotInstalledByVelopack()
    {
        // As Program.Main does before anything else.
        VelopackApp.Build().Run();
        // The update URL points at loopback port 1, and the assertions check that the result is
        // not updated and carries a warning rather than throwing.
        var updater = new SelfUpdater(() => "http://127.0.0.1:1/launcher", _ => UpdateEndpoint.CreateClient());

        var result = await updater.CheckAndApplyAsync(CancellationToken.None);

        Assert.False(result.Updated);
        Assert.Contains("không tự cập nhật", result.Warning);
    }

    [Fact]
    public void StartupLogRecordsStagesAndRedactsCredentialValues()
    {
        // The log is written inside the folder passed in, and LogPath names the file that is read
        // back below.
        var diagnostics = new StartupDiagnostics(_work.FullName);

        diagnostics.Info("persistent-config-loaded");
        // The exception text and the extra message both carry secrets, and each value must become
        // [redacted] while the words around it stay: "401 Authorization: Bearer abc123 token=t0k
        // from api" becomes "401 Authorization=[redacted] token=[redacted] from api".
        diagnostics.Failure("wpf-startup-failed", new HttpRequestException("401 Authorization: Bearer abc123 token=t0k from api"), "password=hunter2 sent");

        var log = File.ReadAllText(diagnostics.LogPath);
        Assert.Contains(" INFO session=", log);
        Assert.Contains("stage=persistent-config-loaded", log);
        Assert.Contains("stage=wpf-startup-failed", log);
        Assert.Contains("401 Authorization=[redacted] token=[redacted] from api", log);
        Assert.Contains("message=password=[redacted] sent", log);
        // The raw values must not appear anywhere in the file, not just on the lines checked
        // above.
        Assert.DoesNotContain("abc123", log);
        Assert.DoesNotContain("hunter2", log);
    }
}
