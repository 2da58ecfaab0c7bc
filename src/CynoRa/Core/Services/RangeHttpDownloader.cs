/*
 * Streams one file from the update origin into a temp path. A partial temp file left by an earlier
 * run is resumed with a Range request; a server that answers 200 instead sends the whole file, and
 * the temp file starts over. The finished file must have exactly the expected size.
 */
using System.Net;
using System.Net.Http.Headers;

namespace CynoRa.Core.Services;

public sealed class RangeHttpDownloader : IDownloader
{
    private readonly HttpClient _http;
    private readonly string _baseUrl;

    /// <summary>
    /// The HttpClient comes from the caller and is not disposed here.
    /// </summary>
    public RangeHttpDownloader(HttpClient http, string baseUrl)
    {
        _http = http;
        _baseUrl = baseUrl;
    }

    public async Task DownloadAsync(string urlRelative, string tempPath, long expectedSize, IProgress<long> progress, CancellationToken ct)
    {
        var uri = UpdateEndpoint.Resolve(_baseUrl, urlRelative);
        long existing = File.Exists(tempPath) ? new FileInfo(tempPath).Length : 0;
        // A leftover longer than expected can't be a prefix of the file, so it is dropped.
        if (existing > expectedSize) existing = 0;

        if (existing < expectedSize)
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, uri);
            if (existing > 0) request.Headers.Range = new RangeHeaderValue(existing, null);
            using var response = await _http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, ct);
            response.EnsureSuccessStatusCode();
            if (response.StatusCode != HttpStatusCode.PartialContent) existing = 0;

            await using var input = await response.Content.ReadAsStreamAsync(ct);
            await using var output = new FileStream(tempPath, existing > 0 ? FileMode.Append : FileMode.Create,
                FileAccess.Write, FileShare.None, 1024 * 1024, useAsync: true);
            progress.Report(existing);
            var buffer = new byte[1024 * 1024];
            int read;
            while ((read = await input.ReadAsync(buffer, ct)) > 0)
            {
                await output.WriteAsync(buffer.AsMemory(0, read), ct);
                existing += read;
                progress.Report(existing);
            }
        }

        if (new FileInfo(tempPath).Length != expectedSize)
            throw new InvalidDataException($"Tải {urlRelative} được {new FileInfo(tempPath).Length} byte, cần {expectedSize} byte.");
        progress.Report(expectedSize);
    }
}
