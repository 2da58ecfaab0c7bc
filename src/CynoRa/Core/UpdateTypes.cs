/*
 * Immutable data carriers for the self-updater: a progress record with per-file bytes and overall
 * file counts, an outcome tallying downloaded, skipped and deleted files against a manifest, and a
 * check result pairing availability with the installed version.
 */
namespace CynoRa.Core;

/// <summary>
/// Progress payload reported during the update applier phase.
/// </summary>
public sealed record UpdateProgress(
    string Phase,          // Current phase of the update
    string CurrentFile,    // Current file being processed
    long BytesDone,        // Bytes done for current file
    long BytesTotal,       // Expected bytes for current file
    int FilesDone,         // Total files done so far
    int FilesTotal,        // Total files in this update
    double SpeedMBps = 0); // Current download speed

/// <summary>
/// Result of a completed update operation.
/// </summary>
public sealed class UpdateResult
{
    /// <summary>
    /// Every required init-only member must be set in the object initializer, or construction fails
    /// to compile, and none can change afterwards.
    /// </summary>
    public required ReleaseManifest Manifest { get; init; }
    public required int Downloaded { get; init; }
    public required int Skipped { get; init; }
    public required int Deleted { get; init; }
}

/// <summary>
/// Result of checking for an available update without applying it.
/// </summary>
public sealed record UpdateCheckResult(
    bool UpdateAvailable,
    ReleaseManifest Manifest,
    string InstalledVersion);
