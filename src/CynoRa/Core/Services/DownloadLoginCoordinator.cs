/*
 * Decides at startup whether downloads from the configured base URL may go ahead: they may when
 * the access needs no sign-in or a credential is already stored for that origin.
 */
namespace CynoRa.Core.Services;

public sealed class DownloadLoginCoordinator
{
    private readonly LauncherConfig _config;
    private readonly DownloadAccess _access;

    public DownloadLoginCoordinator(LauncherConfig config, DownloadAccess access)
    {
        _config = config;
        _access = access;
    }

    /// <summary>
    /// The base URL is read on every call, so a profile switch is seen.
    /// </summary>
    public Task<bool> EnsureAsync(CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();
        return Task.FromResult(_access.For(_config.BaseUrl).HasCredential);
    }
}
