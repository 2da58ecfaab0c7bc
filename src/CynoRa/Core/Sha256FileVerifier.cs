/*
 * Streams a file through SHA-256 with a 1 MiB async buffer and returns the 32-byte digest as 64
 * lowercase hex characters.
 */
using System.IO;
using System.Security.Cryptography;

namespace CynoRa.Core;

/// <summary>
/// BCL SHA-256 of a file as lowercase hex, for download verification.
/// </summary>
public sealed class Sha256FileVerifier : IFileVerifier
{
    public async Task<string> Sha256Async(string path, CancellationToken ct)
    {
        // FileShare.Read lets a parallel reader open the same file
        await using var stream = new FileStream(
            path, FileMode.Open, FileAccess.Read, FileShare.Read,
            bufferSize: 1024 * 1024, useAsync: true);
        var hash = await SHA256.HashDataAsync(stream, ct);
        // Convert.ToHexString emits uppercase, hence the lowering.
        return Convert.ToHexString(hash).ToLowerInvariant();
    }
}
