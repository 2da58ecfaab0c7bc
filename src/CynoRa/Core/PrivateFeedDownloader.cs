/*
 * Velopack's file downloader over the launcher's own HttpClient, so the self-update feed is read
 * with the same client (and stored download credential) as the game files, and the launcher's
 * cancellation token stops it. Velopack's headers are added to each request and its timeout, in
 * minutes, bounds each call.
 */
using Velopack.Sources;

namespace CynoRa.Core;

/// <summary>
/// Velopack's file downloader over an HttpClient and CancellationToken given by the caller. Each
/// call builds a deadline from both tokens and the timeout, and SendAsync sends the GET with
/// Velopack's headers. The response is returned only when the status is successful. DownloadFile
/// streams the body to a file with percent progress; DownloadBytes and DownloadString read it
/// whole.
/// </summary>
public sealed class PrivateFeedDownloader : IFileDownloader
{
    private readonly HttpClient _http;
    private readonly CancellationToken _ct;

    public PrivateFeedDownloader(HttpClient http, CancellationToken ct)
    {
        _http = http;
        _ct = ct;
    }

    public async Task DownloadFile(string url, string targetFile, Action<int> progress,
        IDictionary<string, string>? headers = null, double timeout = 30, CancellationToken cancelToken = default)
    {
        using var deadline = Deadline(timeout, cancelToken);
        using var response = await SendAsync(url, headers, deadline.Token);
        // A missing Content-Length gives 0 here, so the percent below stays 0 while the body is
        // copied.
        var total = response.Content.Headers.ContentLength ?? 0;
        await using var source = await response.Content.ReadAsStreamAsync(deadline.Token);
        await using var target = File.Create(targetFile);
        var buffer = new byte[81920];
        long done = 0;
        int read, reported = -1;
        while ((read = await source.ReadAsync(buffer, deadline.Token)) > 0)
        {
            await target.WriteAsync(buffer.AsMemory(0, read), deadline.Token);
            done += read;
            // Reported only when the whole percent changes; an unknown length reports 100 at the end.
            var percent = total > 0 ? (int)Math.Min(100, done * 100 / total) : 0;
            if (percent != reported)
            {
                reported = percent;
                progress?.Invoke(percent);
            }
        }
        // This also covers an empty body, where the loop never runs and nothing has been reported
        // yet.
        if (reported != 100)
            progress?.Invoke(100);
    }

    public async Task<byte[]> DownloadBytes(string url, IDictionary<string, string>? headers = null, double timeout = 30)
    {
        // With no token parameter, only the constructor's token and the timeout can stop this
        // call.
        using var deadline = Deadline(timeout, default);
        using var response = await SendAsync(url, headers, deadline.Token);
        return await response.Content.ReadAsByteArrayAsync(deadline.Token);
    }

    public async Task<string> DownloadString(string url, IDictionary<string, string>? headers = null, double timeout = 30)
    {
        using var deadline = Deadline(timeout, default);
        using var response = await SendAsync(url, headers, deadline.Token);
        return await response.Content.ReadAsStringAsync(deadline.Token);
    }

    private CancellationTokenSource Deadline(double timeoutMinutes, CancellationToken cancelToken)
    {
        var deadline = CancellationTokenSource.CreateLinkedTokenSource(_ct, cancelToken);
        // Velopack's timeout is in minutes, so the default of 30 allows half an hour for the whole
        // call.
        deadline.CancelAfter(TimeSpan.FromMinutes(timeoutMinutes));
        return deadline;
    }

    private async Task<HttpResponseMessage> SendAsync(string url, IDictionary<string, string>? headers, CancellationToken ct)
    {
        using var request = new HttpRequestMessage(HttpMethod.Get, url);
        // A header that TryAddWithoutValidation refuses is skipped, not raised as an error.
        foreach (var (name, value) in headers ?? new Dictionary<string, string>())
            request.Headers.TryAddWithoutValidation(name, value);
        var response = await _http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, ct);
        try
        {
            response.EnsureSuccessStatusCode();
            return response;
        }
        catch
        {
            // On a failure status the caller never receives the response, so it is disposed here
            // before rethrowing.
            response.Dispose();
            throw;
        }
    }
}
