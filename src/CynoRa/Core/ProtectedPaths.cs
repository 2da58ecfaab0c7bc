/*
 * Glob lists, matched by GlobMatcher, that keep the launcher's and the player's own files out of
 * an update's reach.
 */
namespace CynoRa.Core;

public static class ProtectedPaths
{
    /// <summary>
    /// Written by the launcher or the game itself, never taken from a release: the launcher copies
    /// Patch/loginserver.txt from a preset, the game writes its accounts, caches and logs.
    /// </summary>
    public static IReadOnlyList<string> NeverInstalled { get; } =
    [
        ".launcher/**", "Accounts/**", "Bin64/ShaderCache/**", "Bin64/LogDirectory/**",
        "Bin64/CEGUI.log", "Patch/loginserver.txt"
    ];

    /// <summary>
    /// Never deleted by an update, whatever the manifest's own protected list says.
    /// </summary>
    public static IReadOnlyList<string> ImmutableProtected { get; } =
    [
        ".launcher/**", "Accounts/**"
    ];
}
