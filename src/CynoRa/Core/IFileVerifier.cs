/*
 * Contract for computing a file's SHA-256 as a string.
 */
namespace CynoRa.Core;

/// <summary>SHA-256 only (lowercase hex). Caller supplies expected hash from manifest.</summary>
public interface IFileVerifier
{
    Task<string> Sha256Async(string path, CancellationToken ct);
}
