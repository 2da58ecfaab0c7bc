/*
 * Starts the game from the install root and watches it. Both the executable and the working folder
 * are resolved under the root through PathSecurity. IsRunning also sees a Game.exe that runs from
 * the install root without this launcher having started it, so an update never patches files of
 * a running game. GameExited carries the exit code and how long the process ran.
 */
using System.ComponentModel;
using System.Diagnostics;
using CynoRa.Core.Interfaces;
using CynoRa.Core.Security;

namespace CynoRa.Core.Services;

public sealed class GameProcessLauncher : IGameProcessLauncher
{
    private readonly Func<string> _installRoot;
    private Process? _process;

    public GameProcessLauncher(Func<string> installRoot)
    {
        _installRoot = installRoot;
    }

    public event EventHandler<GameProcessExitedEventArgs>? GameExited;

    public bool IsRunning => _process is { HasExited: false } || GameRunsFromInstallRoot();

    public void Launch(string installRoot, string relativeExePath, string args, string relativeCwd)
    {
        var exe = PathSecurity.GetSafeFullPath(installRoot, relativeExePath);
        var cwd = PathSecurity.GetSafeFullPath(installRoot, relativeCwd);
        var process = new Process
        {
            StartInfo = new ProcessStartInfo(exe, args) { WorkingDirectory = cwd, UseShellExecute = false },
            EnableRaisingEvents = true
        };
        var started = Stopwatch.StartNew();
        process.Exited += (_, _) => GameExited?.Invoke(this, new GameProcessExitedEventArgs(process.ExitCode, started.Elapsed));
        process.Start();
        _process = process;
    }

    private bool GameRunsFromInstallRoot()
    {
        var root = Path.TrimEndingDirectorySeparator(Path.GetFullPath(_installRoot())) + Path.DirectorySeparatorChar;
        foreach (var process in Process.GetProcessesByName("Game"))
        {
            using (process)
            {
                try
                {
                    if (process.MainModule?.FileName.StartsWith(root, StringComparison.OrdinalIgnoreCase) == true)
                        return true;
                }
                // Another user's process or one that just ended cannot be read; it is not ours.
                catch (Exception ex) when (ex is Win32Exception or InvalidOperationException)
                {
                }
            }
        }
        return false;
    }
}
