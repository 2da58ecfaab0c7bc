/*
 * Runs the launcher's startup sequence once WPF starts. It loads persisted settings, checks the
 * endpoints, makes sure the player is signed in for downloads, and makes sure a usable install
 * folder exists, all before the main window is built. Only then are the services created and
 * handed to the main view model. Their lambdas read the shared config object on every call, so
 * later changes to it are seen. A step that declines ends the app quietly; an unexpected exception
 * is logged, shown with the log path, and ends the app with code 1.
 */
using System.IO;
using System.Net.Http;
using System.Windows;
using CynoRa.Core;
using CynoRa.Core.Security;
using CynoRa.Core.Services;
using CynoRa.ViewModels;
using CynoRa.Views;
using CynoRa.Views.Dialogs;

namespace CynoRa;

public partial class App : Application
{
    protected override async void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        var diagnostics = StartupDiagnostics.Current;
        diagnostics.Info("wpf-startup");
        // Dialogs may open and close before any main window exists, and in this mode closing them
        // does not end the app. The mode switches to main-window-close once the real window is
        // assigned below.
        ShutdownMode = ShutdownMode.OnExplicitShutdown;
        try
        {
            var config = LauncherConfig.LoadPersistent();
            diagnostics.Info("persistent-config-loaded");
            DownloadAccess.ValidateEndpoints(config);
            diagnostics.Info("endpoints-validated");
            var downloadAccess = DownloadAccess.ForLauncher(new WindowsCredentialStore());
            var downloadLogin = new DownloadLoginCoordinator(config, downloadAccess);
            // A false result means sign-in did not complete, so startup stops with exit code 0 and
            // no window is shown.
            if (!await downloadLogin.EnsureAsync(CancellationToken.None))
            {
                Shutdown();
                return;
            }
            var needsInstallRoot = string.IsNullOrWhiteSpace(config.InstallRoot);
            if (!needsInstallRoot)
            {
                try
                {
                    // Validate returns the value to keep, which replaces the stored one. Any of
                    // the caught exception types marks the folder unusable and leads to the prompt
                    // below.
                    config.InstallRoot = InstallRootPolicy.Validate(config.InstallRoot);
                }
                catch (Exception exception) when (
                    exception is InvalidDataException or ArgumentException or IOException or UnauthorizedAccessException)
                {
                    needsInstallRoot = true;
                }
            }

            if (needsInstallRoot)
            {
                // The loader fetches the live release pointer and then the manifest it names. It
                // checks that manifest against the live version. Each call builds and disposes its
                // own HTTP client.
                var installDialog = new InstallLocationDialog(defaultPath: null, releaseLoader: async ct =>
                {
                    using var http = downloadAccess.For(config.BaseUrl).CreateClient();
                    var source = new HttpManifestSource(http, config.BaseUrl);
                    var live = await source.GetLiveAsync(ct);
                    var manifest = await source.GetManifestAsync(live.Manifest, ct);
                    ManifestValidation.Validate(manifest, live.Version);
                    return manifest;
                });
                if (installDialog.ShowDialog() != true)
                {
                    Shutdown();
                    return;
                }
                config.InstallRoot = installDialog.InstallRoot;
                config.SavePersistent();
            }
            diagnostics.Info("install-root-ready");

            var environmentManager = new EnvironmentManager(config);
            var statusService = new ServerStatusService();
            var processLauncher = new GameProcessLauncher(() => config.InstallRoot);
            var registerClient = new RegisterClient(
                () => downloadAccess.For(config.BaseUrl).CreateClient(),
                () => config.ApiBaseUrl);
            var selfUpdater = new SelfUpdater(
                () => config.LauncherFeedUrl,
                _ => downloadAccess.For(config.BaseUrl).CreateClient());
            var viewModel = new MainViewModel(
                config, environmentManager, statusService, processLauncher, registerClient,
                selfUpdater,
                downloadAccess: downloadAccess,
                ensureLogin: downloadLogin.EnsureAsync);
            // The event is marshalled to the UI thread. Only an origin matching the current
            // BaseUrl, read when the event fires, reaches the view model.
            downloadAccess.AuthenticationRequired += (_, origin) => Dispatcher.BeginInvoke(() =>
            {
                if (DownloadOrigin.Same(origin, DownloadOrigin.Of(config.BaseUrl)))
                {
                    viewModel.NotifyDownloadAuthenticationRequired();
                }
            });

            var mainWindow = new MainWindow { DataContext = viewModel };
            MainWindow = mainWindow;
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            mainWindow.Show();
            diagnostics.Info("main-window-shown");

            // News loading runs unawaited. The update check is awaited, so an exception from it
            // still reaches the catch below.
            _ = viewModel.LoadNewsAsync(CancellationToken.None);
            await viewModel.CheckForUpdateAsync();
        }
        catch (OperationCanceledException)
        {
            diagnostics.Info("wpf-startup-cancelled");
            Shutdown();
        }
        catch (Exception exception)
        {
            diagnostics.Failure("wpf-startup-failed", exception);
            MessageBox.Show(
                "Không thể khởi tạo launcher. Kiểm tra cấu hình endpoint, quyền ghi và thư mục cài đặt.\n\n" +
                $"Log kỹ thuật: {StartupDiagnostics.Current.LogPath}",
                "WELNOROGame",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
            Shutdown(1);
        }
    }
}
