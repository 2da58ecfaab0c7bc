/*
 * Contract for downloading a file, given by relative URL, to a temp path while reporting byte
 * progress.
 */
namespace CynoRa.Core;

/// <summary>Streaming download with resume (Range). Caller supplies relative URL + temp path + expected bytes.</summary>
public interface IDownloader
{
    Task DownloadAsync(
        string urlRelative,
        string tempPath,
        long expectedSize,
        IProgress<long> progress,
        CancellationToken ct);
}
