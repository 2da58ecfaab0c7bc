/*
 * Downloads the live manifest and release manifests relative to a base URL and hands the raw bytes
 * to ManifestValidation. Both public methods go through ReadAsync, which enforces a 15-second
 * deadline and a byte cap (64 KiB for live, 16 MiB for a release manifest). Only the live manifest
 * gets the extra ManifestValidation.Live check after parsing.
 */
namespace CynoRa.Core;

using CynoRa.Core.Security;

public sealed class HttpManifestSource : IManifestSource
{
    private readonly HttpClient http;
    private readonly string baseUrl;
    private readonly string livePath;

    /// <summary>
    /// The HttpClient comes from the caller and is not disposed here.
    /// </summary>
    public HttpManifestSource(HttpClient http, string baseUrl, string livePath = "live.json")
    {
        this.http = http;
        this.baseUrl = baseUrl;
        this.livePath = livePath;
    }

    public async Task<LiveJson> GetLiveAsync(CancellationToken ct)
    {
        var live = await ReadAsync<LiveJson>(livePath, 64 * 1024, ct);
        ManifestValidation.Live(live);
        return live;
    }

    public Task<ReleaseManifest> GetManifestAsync(string manifestRelativePath, CancellationToken ct) =>
        ReadAsync<ReleaseManifest>(manifestRelativePath, 16 * 1024 * 1024, ct);

    private async Task<T> ReadAsync<T>(string path, int limit, CancellationToken ct)
    {
        // Linked source: the caller's token still cancels, and the 15-second limit covers both the
        // headers and the whole body read.
        using var deadline = CancellationTokenSource.CreateLinkedTokenSource(ct);
        deadline.CancelAfter(TimeSpan.FromSeconds(15));
        // ResponseHeadersRead lets the declared size be checked before any body is buffered.
        using var response = await http.GetAsync(
            UpdateEndpoint.Resolve(baseUrl, path),
            HttpCompletionOption.ResponseHeadersRead,
            deadline.Token);
        response.EnsureSuccessStatusCode();
        // A missing Content-Length compares as false (null > int), so the loop below still
        // enforces the cap.
        if (response.Content.Headers.ContentLength > limit)
        {
            throw new InvalidDataException("Manifest vượt kích thước cho phép.");
        }

        await using var stream = await response.Content.ReadAsStreamAsync(deadline.Token);
        using var output = new MemoryStream();
        var buffer = new byte[64 * 1024];
        int read;
        while ((read = await stream.ReadAsync(buffer, deadline.Token)) > 0)
        {
            // The check comes before the write, so no more than limit bytes are held: with 64 KiB,
            // a 65,537-byte body throws when the total would pass 65,536.
            if (output.Length + read > limit)
            {
                throw new InvalidDataException("Manifest vượt kích thước cho phép.");
            }

            output.Write(buffer, 0, read);
        }

        return ManifestValidation.Parse<T>(output.ToArray());
    }
}
