/*
 * Decides where the game is installed: the default folder, and the check every chosen folder
 * passes before the launcher scans or writes to it.
 */
namespace CynoRa.Core;

public static class InstallRootPolicy
{
    public static string DefaultPath { get; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CynoRa", "Game");

    /// <summary>
    /// Returns the full path, without a trailing separator, of an absolute folder; an empty,
    /// relative or drive-root path throws InvalidDataException.
    /// </summary>
    public static string Validate(string? path)
    {
        if (string.IsNullOrWhiteSpace(path) || !Path.IsPathFullyQualified(path))
            throw new InvalidDataException("Thư mục cài đặt phải là đường dẫn tuyệt đối.");
        var full = Path.TrimEndingDirectorySeparator(Path.GetFullPath(path));
        if (Path.TrimEndingDirectorySeparator(Path.GetPathRoot(full)!) == full)
            throw new InvalidDataException("Không thể cài game vào thư mục gốc của ổ đĩa.");
        return full;
    }
}
