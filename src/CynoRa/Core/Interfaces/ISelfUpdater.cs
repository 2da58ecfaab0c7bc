/*
 * Contract for updating the launcher itself and reporting the outcome as a SelfUpdateResult.
 */
namespace CynoRa.Core.Interfaces;

public interface ISelfUpdater
{
    /// <summary>Velopack feed when configured; else UI-only secondary manifest updater/launcher/manifest.json.</summary>
    Task<SelfUpdateResult> CheckAndApplyAsync(CancellationToken ct);
}
