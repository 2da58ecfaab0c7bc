using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The launch pipeline: brings the resources up to date, loads them, and opens the game scene,
/// reporting each stage to the launcher's view.
/// </summary>
public sealed class LaunchApp
{
    private readonly Scene launcherScene;
    private readonly ILaunchView view;
    private readonly ILaunchResources resources;
    private readonly CancellationToken ct;

    public LaunchApp(Scene launcherScene, ILaunchView view, ILaunchResources resources, CancellationToken ct)
    {
        this.launcherScene = launcherScene;
        this.view = view;
        this.resources = resources;
        this.ct = ct;
    }

    /// <summary>
    /// Runs the pipeline and calls onReady once the game scene is loaded. A failure is logged and
    /// shown with a retry that runs the pipeline again; cancellation ends it quietly.
    /// </summary>
    public async UniTask RunAsync(Action onReady)
    {
        try
        {
            if (view.IsAvailable) view.ResetProgress();
            await resources.UpdateAsync(ct);
            Report("Update complete", 1f);
            await resources.LoadAsync(progress => Report("Loading resources", progress), ct);
            onReady();
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            // The launcher is gone; there is nothing left to report to.
        }
        catch (Exception e)
        {
            // Logged first, so the view can show the exception it captured from the log.
            Debug.LogException(e);
            if (view.IsAvailable) view.ShowError(e.Message, () => RunAsync(onReady).Forget(Debug.LogException));
        }
    }

    /// <summary>
    /// Activates the game scene, then unloads the launcher scene, which takes the loading view
    /// with it.
    /// </summary>
    public async UniTask OpenSceneAsync()
    {
        await resources.ActivateSceneAsync();
        AsyncOperation unload = SceneManager.UnloadSceneAsync(launcherScene);
        while (!unload.isDone) await UniTask.Yield();
    }

    private void Report(string stage, float progress)
    {
        if (view.IsAvailable) view.ReportProgress(stage, progress);
    }
}
