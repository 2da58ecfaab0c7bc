/*
 * Entry point. It first lets Velopack handle its startup hooks. It then either runs the WPF app
 * or, when --verify is the first argument, runs a console check and download of game files and
 * returns an exit code. The console path needs a download credential the launcher has already
 * stored, and it never prompts for sign-in. It returns 0 only when the update run finishes.
 */
using System.Windows;
using CynoRa.Core;
using CynoRa.Core.Security;
using CynoRa.Core.Services;
using Velopack;

namespace CynoRa;

internal static class Program
{
    [STAThread]
    private static int Main(string[] args)
    {
        try
        {
            // Runs before anything else in Main. A failure is logged and rethrown, so the process
            // ends without reaching the UI or the verify path.
            VelopackApp.Build().SetLogger(new VelopackStartupLogger(StartupDiagnostics.Current)).Run();
        }
        catch (Exception exception)
        {
            StartupDiagnostics.Current.Failure("velopack-bootstrap-failed", exception);
            throw;
        }
        StartupDiagnostics.Current.Info("process-start");

        if (args.Length > 0 && args[0] == "--verify")
        {
            // The folder comes from the second argument, else the persisted InstallRoot, else the
            // default path.
            var root = args.Length > 1
                ? args[1]
                : LauncherConfig.LoadPersistent().InstallRoot is { Length: > 0 } saved ? saved : InstallRootPolicy.DefaultPath;
            try
            {
                // Blocks Main until the check ends. GetResult rethrows the original exception
                // rather than an AggregateException.
                return RunVerifyAsync(root).GetAwaiter().GetResult();
            }
            catch (Exception exception)
            {
                StartupDiagnostics.Current.Failure("verify-initialize-failed", exception);
                Console.Error.WriteLine("Không thể khởi tạo kiểm tra. Mở launcher để kiểm tra cấu hình và quyền tải.");
                return 1;
            }
        }

        var app = new App();
        app.InitializeComponent();
        return app.Run();
    }

    private static async Task<int> RunVerifyAsync(string installRoot)
    {
        var config = LauncherConfig.LoadPersistent();
        try
        {
            DownloadAccess.ValidateEndpoints(config);
        }
        catch (Exception)
        {
            Console.Error.WriteLine("Cấu hình endpoint tải không hợp lệ.");
            return 1;
        }
        Console.WriteLine($"origin:      {DownloadOrigin.Of(config.BaseUrl)}");
        Console.WriteLine($"installRoot: {installRoot}");
        Console.WriteLine();

        var access = DownloadAccess.ForLauncher(new WindowsCredentialStore());
        if (!access.For(config.BaseUrl).HasCredential)
        {
            Console.Error.WriteLine("Hãy mở launcher và đăng nhập quyền tải trước khi dùng --verify.");
            return 1;
        }
        // One client serves both the manifest source and the downloader, and it is disposed when
        // the method returns.
        using var http = access.For(config.BaseUrl).CreateClient();
        var processLauncher = new GameProcessLauncher(() => installRoot);
        var service = new UpdateService(
            new HttpManifestSource(http, config.BaseUrl),
            new Sha256FileVerifier(),
            new RangeHttpDownloader(http, config.BaseUrl),
            new LocalFileSync(),
            maxConcurrency: 6,
            gameRunning: () => processLauncher.IsRunning);
        // This path has no UI synchronization context, so Progress callbacks run on thread-pool
        // threads and lines may print out of order. A downloading report with 3 of 10 files done
        // prints as "[3/10] …"; every other report prints only its phase name.
        var progress = new Progress<UpdateProgress>(p =>
        {
            if (p.Phase == "downloading" && p.FilesTotal > 0)
            {
                Console.WriteLine($"[{p.FilesDone}/{p.FilesTotal}] {p.BytesDone}/{p.BytesTotal} bytes ({p.SpeedMBps:F1} MB/s)");
            }
            else
            {
                Console.WriteLine(p.Phase);
            }
        });

        try
        {
            var result = await service.RunAsync(installRoot, progress, CancellationToken.None);
            Console.WriteLine();
            Console.WriteLine($"version:    {result.Manifest.Version}");
            Console.WriteLine($"downloaded: {result.Downloaded}");
            Console.WriteLine($"skipped:    {result.Skipped}");
            Console.WriteLine($"deleted:    {result.Deleted}");
            return 0;
        }
        catch (Exception ex)
        {
            StartupDiagnostics.Current.Failure("verify-update-failed", ex);
            Console.Error.WriteLine($"FAILED: {ex}");
            return 1;
        }
    }
}
