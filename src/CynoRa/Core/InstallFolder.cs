/*
 * Classifies an install folder before the launcher scans or writes to it, and returns a kind plus
 * a Vietnamese message when the folder is rejected. Inspect runs its checks in a fixed order: an
 * absent or empty folder, then leftover state or pending markers, then the installed record from
 * LocalFileSync.ReadInstalled, and finally the presence and SHA-256 of the launch executable
 * compared with that record. The first check that matches decides the result. IO or permission
 * errors anywhere become Rejected with the system message.
 */
namespace CynoRa.Core;

using System.IO;
using System.Security.Cryptography;
using CynoRa.Core.Security;

/// <summary>Kết quả đánh giá độ an toàn của một thư mục khi launcher sắp quét/ghi tới nó.</summary>
public enum InstallFolderKind
{
    Empty,
    Managed,
    Interrupted,
    NotManaged,
    ExeMissing,
    ExeMismatch,
    CorruptMetadata,
    Rejected,
    Adoptable
}

public sealed record InstallFolderCheck(InstallFolderKind Kind, string? Problem)
{
    /// <summary>
    /// In Inspect, accepted kinds carry a null Problem and every other kind carries a message.
    /// </summary>
    public bool Accepted => Kind is InstallFolderKind.Empty or InstallFolderKind.Managed
                                    or InstallFolderKind.Interrupted or InstallFolderKind.Adoptable;
}

/// <summary>
/// Phân loại thư mục cài đặt trước mỗi lần scan/cài/cập nhật — để launcher dừng lại bằng một thông
/// điệp tiếng Việt rõ ràng khi thư mục không an toàn.
/// </summary>
public static class InstallFolder
{
    /// <summary>
    /// A relative path with forward slashes; it is both the key matched against the record's file
    /// Path values and the input to GetSafeFullPath.
    /// </summary>
    private const string LaunchExe = "Bin64/Game.exe";

    /// <summary>
    /// So Bin64/Game.exe trên đĩa với bản đã ghi trong .launcher/installed.json.
    /// </summary>
    /// <param name="root">Thư mục người dùng vừa chọn (đã được xác thực là đường dẫn tuyệt đối).</param>
    public static InstallFolderCheck Inspect(string root)
    {
        try
        {
            // A folder that does not exist is treated the same as an empty one.
            if (!Directory.Exists(root) || !Directory.EnumerateFileSystemEntries(root).Any())
            {
                return new InstallFolderCheck(InstallFolderKind.Empty, null);
            }

            // The markers are checked before installed.json is read, so an interrupted run is
            // reported as Interrupted even when its metadata is broken.
            if (File.Exists(PathSecurity.GetSafeFullPath(root, ".launcher/state.json"))
                || File.Exists(PathSecurity.GetSafeFullPath(root, ".launcher/pending")))
            {
                return new InstallFolderCheck(InstallFolderKind.Interrupted, null);
            }

            ReleaseManifest? installed;
            try
            {
                installed = LocalFileSync.ReadInstalled(root);
            }
            catch (Exception ex) when (ex is InvalidDataException || ex is System.Text.Json.JsonException)
            {
                return new InstallFolderCheck(InstallFolderKind.CorruptMetadata,
                    "Không đọc được .launcher/installed.json (hỏng hoặc sai định dạng) nên chưa chắc đây là bản game WELNORO.");
            }

            // A null record from ReadInstalled is reported as NotManaged.
            if (installed is null)
            {
                return new InstallFolderCheck(InstallFolderKind.NotManaged,
                    "Thư mục này đã có file nhưng launcher chưa quản lý nó (thiếu .launcher/installed.json).");
            }

            var exe = installed.Files.First(f => f.Path == LaunchExe);
            var path = PathSecurity.GetSafeFullPath(root, LaunchExe);
            if (!File.Exists(path))
            {
                return new InstallFolderCheck(InstallFolderKind.ExeMissing,
                    "Thiếu Bin64/Game.exe trong thư mục này.");
            }

            // Exact string equality against the lowercase hex returned by HashOf.
            return HashOf(path) == exe.Sha256
                ? new InstallFolderCheck(InstallFolderKind.Managed, null)
                : new InstallFolderCheck(InstallFolderKind.ExeMismatch,
                    "Bin64/Game.exe không khớp với bản đã ghi trong .launcher/installed.json (file bị sửa hoặc hỏng).");
        }
        catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
        {
            return new InstallFolderCheck(InstallFolderKind.Rejected,
                "Không đọc được thư mục này: " + ex.Message);
        }
    }

    /// <summary>
    /// Streams the file through SHA-256 without loading it whole, and returns 64 lowercase hex
    /// characters.
    /// </summary>
    private static string HashOf(string path)
    {
        using var stream = File.OpenRead(path);
        return Convert.ToHexString(SHA256.HashData(stream)).ToLowerInvariant();
    }
}
