/*
 * Contract for fetching the live descriptor and a release manifest by relative path, both
 * asynchronously and cancellably.
 */
namespace CynoRa.Core;

/// <summary>HTTPS fetch of manifest.json + live.json relative to configured OriginBase.</summary>
public interface IManifestSource
{
    Task<LiveJson> GetLiveAsync(CancellationToken ct);

    /// <summary>Primary path: .../manifest.json. Secondary path: ui_manifest.json (different relativePath in live).</summary>
    Task<ReleaseManifest> GetManifestAsync(string manifestRelativePath, CancellationToken ct);
}
