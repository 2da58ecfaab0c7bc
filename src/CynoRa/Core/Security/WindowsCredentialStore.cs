/*
 * Keeps one download username and password per HTTPS origin on disk, encrypted with Windows DPAPI
 * for the current user. Each origin's canonical form, with a fixed prefix, is hashed with SHA-256.
 * The lowercase hex of that hash names the origin's file, and the same hash is passed as DPAPI
 * entropy, so a blob decrypts only for the origin it was written for. Every public operation first
 * opens an exclusive lock file and holds it until it returns, so reads, writes and removals from
 * several launcher processes run one at a time. Writes go to a temp file and are then moved over
 * the target.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace CynoRa.Core.Security;

public sealed class WindowsCredentialStore : IDownloadCredentialStore
{
    private readonly string _directory;
    public WindowsCredentialStore(string? directory = null)
    {
        _directory = directory ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CynoRa", "Credentials");
    }

    /// <summary>
    /// Non-HTTPS origins throw before any path is built, so plain-HTTP credentials are never read,
    /// written or removed.
    /// </summary>
    private (string Path, byte[] Entropy) Location(Uri origin)
    {
        if (origin.Scheme != "https") throw new InvalidDataException("Credential chỉ được lưu cho HTTPS.");
        var canonical = DownloadOrigin.Of(origin.AbsoluteUri).AbsoluteUri;
        var entropy = SHA256.HashData(Encoding.UTF8.GetBytes("CynoRa/download/v1/" + canonical));
        return (PathSecurity.GetSafeFullPath(_directory, Convert.ToHexString(entropy).ToLowerInvariant() + ".bin"), entropy);
    }
    /// <summary>
    /// FileShare.None makes a second process opening the lock get an IOException rather than wait,
    /// and callers dispose it with using at the end of each operation.
    /// </summary>
    private FileStream Acquire()
    {
        PathSecurity.RejectReparsePoints(_directory);
        Directory.CreateDirectory(_directory);
        return new FileStream(PathSecurity.GetSafeFullPath(_directory, "credentials.lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
    }
    public DownloadCredential? Read(Uri origin) { using var lockFile = Acquire(); return ReadUnlocked(origin); }
    private DownloadCredential? ReadUnlocked(Uri origin)
    {
        var (path, entropy) = Location(origin);
        // A missing file means no stored credential and is not an error.
        if (!File.Exists(path)) return null;
        byte[]? clear = null;
        try
        {
            // Defensive bound: never admit an unexpectedly large local blob to memory/JSON parser.
            if (new FileInfo(path).Length > 16 * 1024) return null;
            clear = ProtectedData.Unprotect(File.ReadAllBytes(path), entropy, DataProtectionScope.CurrentUser);
            var payload = JsonSerializer.Deserialize<Payload>(clear);
            // The origin saved inside the payload must equal the requested canonical origin, so a
            // file copied or renamed to another origin's name yields null.
            return payload is not null && payload.Origin == DownloadOrigin.Of(origin.AbsoluteUri).AbsoluteUri ? new DownloadCredential(payload.Username, payload.Password) : null;
        }
        catch (Exception ex) when (ex is CryptographicException or JsonException or ArgumentException) { return null; }
        finally { if (clear is not null) CryptographicOperations.ZeroMemory(clear); }
    }
    public void Write(Uri origin, DownloadCredential credential)
    {
        using var lockFile = Acquire();
        var (path, entropy) = Location(origin);
        var payloadBytes = JsonSerializer.SerializeToUtf8Bytes(new Payload(DownloadOrigin.Of(origin.AbsoluteUri).AbsoluteUri, credential.Username, credential.Password));
        // A fresh GUID per write keeps two temp files from ever colliding, and FileMode.CreateNew
        // below refuses to reuse an existing name.
        var temporary = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try
        {
            var encrypted = ProtectedData.Protect(payloadBytes, entropy, DataProtectionScope.CurrentUser);
            using (var stream = new FileStream(temporary, FileMode.CreateNew, FileAccess.Write, FileShare.None)) { stream.Write(encrypted); stream.Flush(true); }
            // The move replaces any older blob in one step, so a reader never sees a half-written
            // file.
            File.Move(temporary, path, overwrite: true);
        }
        finally { CryptographicOperations.ZeroMemory(payloadBytes); File.Delete(temporary); }
    }

    public void Remove(Uri origin, DownloadCredential? expected = null)
    {
        using var lockFile = Acquire();
        // A stale failure must not erase a credential that a concurrent successful startup just stored.
        var current = ReadUnlocked(origin);
        // With no expected value the file is removed unconditionally; otherwise only when the
        // stored credential Matches expected.
        if (expected is null || current is not null && current.Matches(expected)) File.Delete(Location(origin).Path);
    }
    /// <summary>
    /// The origin is stored with the secret so ReadUnlocked can reject a blob that sits under
    /// another origin's file name.
    /// </summary>
    private sealed record Payload(string Origin, string Username, string Password);
}
