/*
 * Contract for starting the game from the install folder, reporting whether it runs and raising
 * GameExited with its exit code and run time.
 */
namespace CynoRa.Core.Interfaces;

public sealed record GameProcessExitedEventArgs(int ExitCode, TimeSpan RanFor);

/// <summary>Launches the game executable from install root (never via updates dir).</summary>
public interface IGameProcessLauncher
{
    bool IsRunning { get; }

    /// <summary>
    /// Executable and working directory are given relative to installRoot.
    /// </summary>
    void Launch(string installRoot, string relativeExePath, string args, string relativeCwd);

    event EventHandler<GameProcessExitedEventArgs> GameExited;
}
