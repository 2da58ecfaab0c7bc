/// <summary>
/// The launcher's side of the launch pipeline: LaunchApp reports its stages and failures here
/// and never touches the UI itself.
/// </summary>
public interface ILaunchView
{
    /// <summary>False once the view is destroyed or disabled; nothing is reported to it then.</summary>
    bool IsAvailable { get; }

    void ResetProgress();

    void ReportProgress(string stage, float progress);

    /// <summary>Shows the failure; retry runs the pipeline again.</summary>
    void ShowError(string message, System.Action retry);

    void CreateView();
}
