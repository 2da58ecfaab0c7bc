/*
 * Checks the launcher's Velopack feed for a newer version, then downloads it and restarts into it,
 * or reports why nothing happened. On every call the feed base URL is read and passed through
 * DownloadOrigin.Validate, and a client is built for that base and disposed when the call ends.
 * Exceptions from the check or the download are not caught here and reach the caller.
 */
using Velopack;
using Velopack.Sources;

namespace CynoRa.Core;

/// <param name="Updated">True when an update was downloaded and the launcher is restarting into the new version.</param>
/// <param name="NewVersion">Version that was applied, set only when Updated is true.</param>
/// <param name="Warning">Non-fatal problem (cannot self-update, feed unreachable, download failed); launch continues on the current version.</param>
public sealed record SelfUpdateResult(bool Updated, string? NewVersion, string? Warning = null);

/// <summary>
/// Self-update of the launcher shell through Velopack, fed by the launcher feed URL.
/// On Updated is true the call never returns: ApplyUpdatesAndRestart terminates this
/// process and starts the new version.
/// </summary>
public sealed class SelfUpdater : Interfaces.ISelfUpdater
{
    private readonly Func<string> launcherFeedUrl;
    private readonly Func<string, HttpClient> clientFactory;

    public SelfUpdater(Func<string> launcherFeedUrl, Func<string, HttpClient> clientFactory)
    {
        this.launcherFeedUrl = launcherFeedUrl;
        this.clientFactory = clientFactory;
    }

    public async Task<SelfUpdateResult> CheckAndApplyAsync(CancellationToken ct)
    {
        var feedBase = launcherFeedUrl();
        Security.DownloadOrigin.Validate(feedBase);

        var http = clientFactory(feedBase);
        try
        {
            var manager = new UpdateManager(
                new SimpleWebSource(feedBase, new PrivateFeedDownloader(http, ct)));
            // An app not started from a Velopack install cannot update itself, so this returns a
            // warning before the feed is queried.
            if (!manager.IsInstalled)
                return new SelfUpdateResult(false, null,
                    "Launcher này không chạy từ bản cài đặt (thiếu Update.exe) nên không tự cập nhật. Chạy CynoRa-win-Setup.exe một lần.");

            // CheckForUpdatesAsync takes no CancellationToken, so WaitAsync keeps the
            // caller's token responsive.
            var update = await manager.CheckForUpdatesAsync().WaitAsync(ct);
            // A null update means the feed offers no version newer than the running one.
            if (update is null) return new SelfUpdateResult(false, null);

            await manager.DownloadUpdatesAsync(update, cancelToken: ct);

            // Keep Win32 work non-cancellable; only fail before replacing the installed shell.
            ct.ThrowIfCancellationRequested();
            // After a finished download, cancellation is honored only at the check just above;
            // once ApplyUpdatesAndRestart starts, the caller's token no longer affects it.
            manager.ApplyUpdatesAndRestart(update);
            return new SelfUpdateResult(true, update.TargetFullRelease.Version.ToString());
        }
        finally { http?.Dispose(); }
    }
}
