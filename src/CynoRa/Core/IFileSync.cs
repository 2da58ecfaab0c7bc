namespace CynoRa.Core;

/// <summary>Atomic file placement (temp → install) and protected/prune-candidate semantics after full verification.</summary>
public interface IFileSync
{
    /// <summary>True when the file must NOT be deleted even if missing from manifest (account data created by the game itself).</summary>
    bool IsProtected(string relativePath, IReadOnlyList<string> protectedGlobs);

    /// <summary>Atomic place from already-verified temp file. Throws on IO error; never leaves a partial file at the target name.</summary>
    void PlaceFile(string installRoot, string relativePath, string verifiedTempPath);

    /// <summary>Launcher-owned candidates not protected, not UI scope, not in manifest may be removed after full verification.
    /// Candidate files excluded from this launcher's secondary manifest are ignored and remain untouched.</summary>
    IEnumerable<string> FindObsoleteFiles(string installRoot, ReleaseManifest manifest);

    /// <summary>Delete only if path is file or safe symlink; never directories, never protected, never UI scope.</summary>
    void DeleteFile(string installRoot, string relativePath);
}
