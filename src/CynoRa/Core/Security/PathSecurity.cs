/*
 * Resolves '/'-separated relative paths from manifests and servers under a root folder and
 * rejects any path that is empty, absolute, climbs with '..' or would land outside the root. It
 * also rejects repeated paths that differ only in case, and paths that pass through a symbolic
 * link or junction. Every broken rule raises InvalidDataException.
 */
namespace CynoRa.Core.Security;

public static class PathSecurity
{
    public static void ValidateRelativePath(string relative)
    {
        // Both separators count, so "..\x" is caught on Windows as well; an empty segment means a
        // leading, trailing or doubled slash.
        if (string.IsNullOrWhiteSpace(relative) || relative.Contains('\0') || relative.Contains(':') ||
            Path.IsPathRooted(relative) ||
            relative.Split('/', '\\').Any(s => s.Length == 0 || s == "." || s == ".."))
            throw new InvalidDataException($"Đường dẫn không hợp lệ: {relative}");
    }

    public static string GetSafeFullPath(string root, string relative)
    {
        ValidateRelativePath(relative);
        var fullRoot = Path.TrimEndingDirectorySeparator(Path.GetFullPath(root));
        var full = Path.GetFullPath(Path.Combine(fullRoot, relative.Replace('/', Path.DirectorySeparatorChar)));
        if (!full.StartsWith(fullRoot + Path.DirectorySeparatorChar, StringComparison.Ordinal))
            throw new InvalidDataException($"Đường dẫn thoát khỏi thư mục gốc: {relative}");
        return full;
    }

    public static void ValidateUniquePaths(IEnumerable<string> paths)
    {
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var path in paths)
        {
            if (!seen.Add(path))
                throw new InvalidDataException($"Đường dẫn bị lặp: {path}");
        }
    }

    /// <summary>
    /// Walks from the path up to its drive root; any existing part that is a reparse point
    /// (symbolic link or junction) is refused.
    /// </summary>
    public static void RejectReparsePoints(string path)
    {
        for (var current = Path.GetFullPath(path); current is not null; current = Path.GetDirectoryName(current))
        {
            FileSystemInfo info = new FileInfo(current);
            if (!info.Exists) info = new DirectoryInfo(current);
            if (info.Exists && info.Attributes.HasFlag(FileAttributes.ReparsePoint))
                throw new InvalidDataException($"Đường dẫn đi qua liên kết tượng trưng: {current}");
        }
    }
}
