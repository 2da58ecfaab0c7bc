/*
 * On Start this component hides the graphics of existing canvases in its scene, creates the
 * GameLoadingView overlay and starts a LaunchApp pipeline. It serves as that pipeline's
 * ILaunchView by turning ResetProgress, ReportProgress and ShowError into overlay calls. While
 * enabled it watches Unity's log so that the first line of a logged exception can be shown as the
 * failure text. The callback passed to RunAsync opens the scene, and faults from either task go to
 * Debug.LogException.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Cysharp.Threading.Tasks;
using DevilLink2.Loading;
using UnityEngine.Scripting.APIUpdating;

[MovedFrom(true, "", "Assembly-CSharp", "Launch")]
public sealed class Launch : MonoBehaviour, ILaunchView
{
    public Image progressFill;
    public Text statusText;
    public Text percentText;

    private LaunchApp launchApp;
    private GameLoadingView loading;
    
    // Error capture: if the initialization pipeline throws while the launcher is
    // still active, this preserves the first line of the exception for the error
    // overlay instead of showing a generic message.
    private string failureDetail;

    private void OnEnable()
    {
        Application.logMessageReceived += CaptureFailure;
    }

    private void OnDisable()
    {
        Application.logMessageReceived -= CaptureFailure;
    }

    private void CaptureFailure(string condition, string stack, LogType type)
    {
        // Only exceptions after the pipeline exists are kept, and each new one replaces the last.
        if (type == LogType.Exception && launchApp != null)
            failureDetail = condition.Split('\n')[0];
    }

    /// <summary>
    /// Unity's overloaded comparison makes this false once the component has been destroyed.
    /// </summary>
    public bool IsAvailable => this != null && isActiveAndEnabled;

    private void Start()
    {
        // The overlay must exist before the pipeline starts reporting progress.
        CreateView();
        ILaunchResources resources = new HotPatch.HotPatchLaunchResources();
        launchApp = new LaunchApp(
            gameObject.scene,
            this,
            resources,
            destroyCancellationToken);

        launchApp.RunAsync(() => OpenAfterIntro().Forget(Debug.LogException)).Forget(Debug.LogException);
    }

    private async UniTask OpenAfterIntro()
    {
        await launchApp.OpenSceneAsync();
    }

    /// <summary>
    /// Every attempt starts with no captured detail and a new attempt count.
    /// </summary>
    public void ResetProgress() { failureDetail = null; loading.InitializationStarted(); loading.Indeterminate("Checking resources"); }

    public void ReportProgress(string stage, float progress)
    {
        if (this == null || !loading) return;
        // Two known stage names map to the one-third and two-thirds bar targets. Any other stage
        // only updates the caption.
        if (stage == "Update complete")
            loading.StageCompleted(false, "Resources ready · preparing game scene");
        else if (stage == "Loading resources" && progress >= 1f)
            loading.StageCompleted(true, "Preparing game interface");
        else loading.Indeterminate(stage);
    }

    public void ShowError(string message, System.Action retry)
    {
        if (!IsAvailable) return;
        // When no exception was captured, a generic message is shown instead.
        string detail = string.IsNullOrWhiteSpace(failureDetail)
            ? "Initialization failed without exception details. Check Unity Console before retrying." : failureDetail;
        // Before re-running, the retry wrapper clears the old detail and resets the caption.
        loading.ShowFailure(detail, () => {
            failureDetail = null;
            loading.Indeterminate("Retrying initialization");
            retry();
        });
    }

    public void CreateView()
    {
        if (loading) return;
        // Disables every Graphic under the scene's canvases, inactive ones included. It runs
        // before the overlay is created, so the overlay's own graphics are not affected.
        foreach (Canvas canvas in gameObject.scene.GetRootGameObjects().SelectMany(g => g.GetComponentsInChildren<Canvas>(true)))
            foreach (Graphic graphic in canvas.GetComponentsInChildren<Graphic>(true)) graphic.enabled = false;
        loading = GameLoadingView.Create(transform);
    }

    /// <summary>
    /// Makes a centered, wrapping, white legacy-font label at vertical offset y that does not catch
    /// raycasts.
    /// </summary>
    private static Text MakeText(Transform parent, string name, float y, Vector2 size, int fontSize)
    {
        GameObject go = new GameObject(name, typeof(RectTransform), typeof(Text));
        go.transform.SetParent(parent, false);
        RectTransform rt = (RectTransform)go.transform;
        rt.sizeDelta = size;
        rt.anchoredPosition = new Vector2(0f, y);
        Text text = go.GetComponent<Text>();
        text.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        text.fontSize = fontSize;
        text.color = Color.white;
        text.alignment = TextAnchor.MiddleCenter;
        text.raycastTarget = false;
        text.horizontalOverflow = HorizontalWrapMode.Wrap;
        return text;
    }
}
