/*
 * Builds, once at type initialisation, the glob list of files the launcher treats as its own:
 * names derived from the running executable plus broad dll, pdb, json and .launcher patterns.
 */
namespace CynoRa.Core;

public static class LauncherSelfProtect
{
    public static IReadOnlyList<string> Patterns { get; } = BuildPatterns();

    private static List<string> BuildPatterns()
    {
        // ProcessPath can be null, and then the names are built from Launch.
        var name = Path.GetFileNameWithoutExtension(Environment.ProcessPath ?? "Launch");

        return
        [
            name + ".exe",
            name + ".dll",
            name + ".pdb",
            name + ".deps.json",
            name + ".runtimeconfig.json",
            "launcher.config.json",
            "*.dll",
            "*.pdb",
            "*.json",
            ".launcher/**"
        ];
    }
}
