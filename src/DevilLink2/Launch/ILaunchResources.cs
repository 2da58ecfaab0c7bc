using System;
using System.Threading;
using Cysharp.Threading.Tasks;

/// <summary>
/// The resources the game needs before its scene opens.
/// </summary>
public interface ILaunchResources
{
    /// <summary>Brings the local copy of the resources up to date.</summary>
    UniTask UpdateAsync(CancellationToken ct);

    /// <summary>Loads the resources and the game scene, reporting 0 to 1; the scene stays hidden.</summary>
    UniTask LoadAsync(Action<float> progress, CancellationToken ct);

    /// <summary>Activates the loaded game scene.</summary>
    UniTask ActivateSceneAsync();
}
