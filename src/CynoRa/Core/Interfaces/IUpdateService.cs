/*
 * Contract for game updates against an install folder. CheckAsync returns what an update would do,
 * while RunAsync performs it, reporting UpdateProgress as it goes and honouring cancellation.
 */
namespace CynoRa.Core.Interfaces;

/// <summary>
/// Orchestrates delta updates: live → manifest fetch → scope/mem check → download → verify → place → prune.
/// Single updater: launcher is the only component that downloads/patches the game.
/// Primary feed = primary manifest + update/releases. Secondary (/ui) = UI-only, never changes primary current version.
/// </summary>
public interface IUpdateService
{
    Task<UpdateCheckResult> CheckAsync(string installRoot, CancellationToken ct);

    Task<UpdateResult> RunAsync(
        string installRoot,
        IProgress<UpdateProgress> progress,
        CancellationToken ct);
}
