/*
 * The game update flow behind the home screen: one run at a time, each with its own cancellation
 * source. A run checks the download sign-in, lets the launcher update itself once, then asks the
 * update service whether the installed client matches the live release. A check only offers the
 * update; a full run downloads, verifies, places and prunes through UpdateService.RunAsync. Either
 * way a finished run leaves the client marked ready, its login server prepared and the play button
 * enabled when the game server is online. Failures end in the status texts and the startup log.
 */
using System.IO;
using System.Net.Http;
using CynoRa.Core;
using CynoRa.Core.Interfaces;
using CynoRa.Core.Services;

namespace CynoRa.ViewModels;

public sealed partial class MainViewModel
{
    /// <summary>
    /// The staging release's live pointer, beside live.json, readable only with the staging token
    /// from an admin unlock, sent in StagingTokenHeader.
    /// </summary>
    private const string StagingLivePath = "staging/live.json";
    private const string StagingTokenHeader = "X-Staging-Token";
    /// <summary>
    /// The launcher updates itself once per start; its warning is kept for every later offer.
    /// </summary>
    private bool _selfUpdateChecked;
    private string? _launcherNotice;

    private async Task RunUpdateFlowAsync(bool checkOnly)
    {
        // A request made while a run is going waits for it, then runs on its own.
        await _updateSerial.WaitAsync();
        var cts = new CancellationTokenSource();
        _updateCts = cts;
        var ct = cts.Token;
        // Taken for this run only, whatever its outcome.
        bool staging = _useStagingFeedOnce && !string.IsNullOrWhiteSpace(_adminStagingToken);
        _useStagingFeedOnce = false;
        HttpClient? http = null;
        IsUpdating = true;
        IsChecking = checkOnly;
        CanPlay = false;
        _currentManifest = null;
        IsProgressIndeterminate = true;
        StatusText = "Đang kiểm tra bản cập nhật...";
        SubStatusText = "";
        DownloadSpeedText = "";
        try
        {
            if (!await _ensureLogin(ct))
            {
                StatusText = "Chưa đăng nhập quyền tải";
                SubStatusText = "Hãy đăng nhập quyền tải rồi thử lại.";
                return;
            }

            if (!_selfUpdateChecked)
            {
                _selfUpdateChecked = true;
                try
                {
                    // Returns only when the launcher is not restarting into a new version.
                    _launcherNotice = (await _selfUpdater.CheckAndApplyAsync(ct)).Warning;
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    StartupDiagnostics.Current.Failure("launcher-self-update-failed", ex);
                    _launcherNotice = $"Không tự cập nhật được launcher: {ex.Message}";
                }
                if (_launcherNotice is not null)
                    StartupDiagnostics.Current.Info("launcher-self-update-warning", _launcherNotice);
            }

            IUpdateService service;
            if (_updateServiceFactory is not null)
            {
                service = _updateServiceFactory();
            }
            else
            {
                // Built as Program.RunVerifyAsync builds it: one client for the manifests and the files.
                http = _downloadAccess?.For(_config.BaseUrl).CreateClient() ?? UpdateEndpoint.CreateClient();
                if (staging)
                    http.DefaultRequestHeaders.Add(StagingTokenHeader, _adminStagingToken);
                service = new UpdateService(
                    new HttpManifestSource(http, _config.BaseUrl, staging ? StagingLivePath : "live.json"),
                    new Sha256FileVerifier(),
                    new RangeHttpDownloader(http, _config.BaseUrl),
                    new LocalFileSync(),
                    maxConcurrency: 6,
                    gameRunning: () => _processLauncher.IsRunning);
            }

            var check = await service.CheckAsync(_installRoot, ct);
            ReleaseManifest ready;
            if (checkOnly)
            {
                if (check.UpdateAvailable)
                {
                    ShowUpdateAvailable(check, _launcherNotice);
                    return;
                }
                ready = check.Manifest;
            }
            else
            {
                // The notes of the release being installed show while it downloads.
                NewsBoard.SetReleaseNotes(check.Manifest.Changelog);
                var result = await service.RunAsync(_installRoot, new Progress<UpdateProgress>(ReportProgress), ct);
                ready = result.Manifest;
                StartupDiagnostics.Current.Info("game-update-finished",
                    $"version={ready.Version} downloaded={result.Downloaded} skipped={result.Skipped} deleted={result.Deleted}");
            }
            MarkReady(ready);
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            StartupDiagnostics.Current.Info("game-update-cancelled");
            StatusText = "Đã hủy kiểm tra/cập nhật.";
            SubStatusText = "";
        }
        catch (FileBlockedBySecurityException ex)
        {
            StartupDiagnostics.Current.Failure("game-update-blocked", ex);
            StatusText = "Phần mềm diệt virus đã chặn file game";
            SubStatusText = $"{ex.Message} Hãy thêm thư mục game vào danh sách loại trừ rồi bấm KIỂM TRA TẬP TIN.";
        }
        catch (Exception ex) when (ex is HttpRequestException or HttpIOException or OperationCanceledException)
        {
            // A deadline of the manifest source ends here too, since the run itself was not cancelled.
            StartupDiagnostics.Current.Failure("game-update-network-failed", ex);
            StatusText = "Không kết nối được máy chủ cập nhật";
            SubStatusText = ex.Message;
            if (_config.AllowOfflinePlay && InstallFolder.Inspect(_installRoot).Kind == InstallFolderKind.Managed
                && LocalFileSync.ReadInstalled(_installRoot) is { } installed)
            {
                MarkReady(installed);
                StatusText = "Chơi ngoại tuyến: không kết nối được máy chủ cập nhật";
            }
        }
        catch (Exception ex)
        {
            StartupDiagnostics.Current.Failure("game-update-failed", ex);
            StatusText = "Kiểm tra/cập nhật thất bại";
            SubStatusText = ex.Message;
        }
        finally
        {
            IsUpdating = false;
            IsChecking = false;
            IsProgressIndeterminate = false;
            DownloadSpeedText = "";
            VersionStatusText = ReadInstalledVersionText();
            // Cleared before Dispose, so a later Cancel never reaches a disposed source.
            if (_updateCts == cts)
                _updateCts = null;
            cts.Dispose();
            http?.Dispose();
            _updateSerial.Release();
        }
    }

    /// <summary>
    /// Marks the client ready to launch from <paramref name="manifest"/> and prepares the login
    /// server for the active profile; play waits for the game server when it is not online yet.
    /// </summary>
    private void MarkReady(ReleaseManifest manifest)
    {
        _currentManifest = manifest;
        IsUpdateAvailable = false;
        NewsBoard.SetReleaseNotes(manifest.Changelog);
        ProgressValue = 100;
        IsProgressIndeterminate = false;
        CanPlay = IsServerOnline && LocalLaunchExeExists();
        StatusText = CanPlay
            ? $"Máy chủ {_envManager.ActiveProfile.DisplayName} trực tuyến!"
            : "Bản client đã sẵn sàng";
        SubStatusText = CanPlay
            ? "Bản client đã sẵn sàng — Bạn có thể nhấn VÀO GAME để tham gia"
            : $"Đang chờ máy chủ {_envManager.ActiveProfile.DisplayName} trực tuyến...";
        // Runs last: its warning replaces the sub-status text.
        EnsureLoginServerForActiveProfile();
    }
}
