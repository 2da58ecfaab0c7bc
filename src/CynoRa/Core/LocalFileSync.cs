/*
 * Applies a verified release to the install folder and records which release is installed. Every
 * path is resolved through PathSecurity against the install root. Downloads are moved into place,
 * and files listed in the saved .launcher/installed.json but absent from the new manifest are
 * reported as obsolete so the caller can delete them.
 */
using CynoRa.Core.Security;
using System.IO;
using System.Text.Json;

namespace CynoRa.Core;

public sealed class LocalFileSync : IFileSync
{
    public bool IsProtected(string relativePath, IReadOnlyList<string> protectedGlobs)
        => GlobMatcher.IsMatch(relativePath.Replace('\\', '/'), protectedGlobs);

    public void PlaceFile(string installRoot, string relativePath, string verifiedTempPath)
    {
        var dest = PathSecurity.GetSafeFullPath(installRoot, relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(dest)!);
        // Checked after the parent folders exist and right before the move, which overwrites any
        // existing file.
        PathSecurity.RejectReparsePoints(dest);
        File.Move(verifiedTempPath, dest, true);
    }

    public IEnumerable<string> FindObsoleteFiles(string installRoot, ReleaseManifest manifest)
    {
        var installed = TryReadInstalled(installRoot);
        // Without a readable record nothing is reported, so a first install never deletes files.
        if (installed is null)
            yield break;
        // The comparison ignores case, so a file whose name only changed case between releases is
        // not reported.
        var known = new HashSet<string>(
            manifest.Files.Select(f => f.Path),
            StringComparer.OrdinalIgnoreCase);
        foreach (var file in installed.Files)
            if (!known.Contains(file.Path))
                yield return file.Path;
    }

    public static ReleaseManifest? ReadInstalled(string root)
    {
        var path = PathSecurity.GetSafeFullPath(root, ".launcher/installed.json");
        if (!File.Exists(path))
            return null;
        var manifest = ManifestValidation.Parse<ReleaseManifest>(File.ReadAllBytes(path));
        // The record is checked against its own version, so it is returned only if it still meets
        // every manifest rule.
        ManifestValidation.Validate(manifest, manifest.Version);
        return manifest;
    }

    public static ReleaseManifest? TryReadInstalled(string root)
    {
        // Only IO, validation and JSON failures become null; any other exception still propagates.
        try
        {
            return ReadInstalled(root);
        }
        catch (Exception ex) when (ex is IOException or InvalidDataException or JsonException)
        {
            return null;
        }
    }

    public static bool IsEmptyOrValidInstall(string root)
        => InstallFolder.Inspect(root).Accepted;

    public static void SaveInstalled(string root, ReleaseManifest manifest)
    {
        var path = PathSecurity.GetSafeFullPath(root, ".launcher/installed.json");
        var temp = PathSecurity.GetSafeFullPath(root, ".launcher/installed.json.tmp");
        // The record is written to a fixed temp name and then moved over the real one, so readers
        // never see a half-written file.
        File.WriteAllText(temp, JsonSerializer.Serialize(manifest, ManifestJson.Options));
        File.Move(temp, path, true);
    }

    public void DeleteFile(string installRoot, string relativePath)
    {
        var path = PathSecurity.GetSafeFullPath(installRoot, relativePath);
        if (File.Exists(path)) File.Delete(path);
    }
}
