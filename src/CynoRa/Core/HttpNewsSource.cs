/*
 * Fetches the news feed from live.json under the base URL and the home-screen background images
 * it names, and keeps both in a cache folder so the next start can paint before the network
 * answers: the feed as it came, per base URL. Reads share a 15-second deadline and a byte cap: the live.json cap of
 * HttpManifestSource for the feed, HomeUiParser.MaxImageBytes for an image. Images are stored
 * under their SHA-256 and returned only when their bytes still match it.
 */
namespace CynoRa.Core;

using System.Security.Cryptography;
using System.Text.Json;
using CynoRa.Core.Security;

public sealed class HttpNewsSource : INewsSource
{
    private const int MaxFeedBytes = 64 * 1024;
    private readonly HttpClient http;
    private readonly string baseUrl;
    private readonly string cacheDir;

    /// <summary>
    /// The HttpClient comes from the caller and is not disposed here.
    /// </summary>
    public HttpNewsSource(HttpClient http, string baseUrl, string cacheDir)
    {
        this.http = http;
        this.baseUrl = baseUrl;
        this.cacheDir = cacheDir;
    }

    /// <summary>
    /// One cached feed per base URL, so a profile switch never paints another server's feed.
    /// </summary>
    private string FeedPath => Path.Combine(cacheDir, "live-" + HashOf(System.Text.Encoding.UTF8.GetBytes(baseUrl))[..16] + ".json");

    public async Task<NewsFeed> GetAsync(CancellationToken ct)
    {
        var bytes = await ReadAsync("live.json", MaxFeedBytes, ct);
        // Parsed before caching, so bytes that are not JSON never replace a good cached copy.
        var feed = NewsFeedParser.Parse(bytes);
        Directory.CreateDirectory(cacheDir);
        await File.WriteAllBytesAsync(FeedPath, bytes, ct);
        return feed;
    }

    /// <summary>
    /// Null when nothing is cached yet or the cached copy cannot be read.
    /// </summary>
    public NewsFeed? ReadCached()
    {
        try
        {
            return NewsFeedParser.Parse(File.ReadAllBytes(FeedPath));
        }
        catch (Exception ex) when (ex is IOException or JsonException)
        {
            return null;
        }
    }

    public async Task<byte[]> GetImageAsync(UiImage image, CancellationToken ct)
    {
        if (ReadCachedImage(image) is { } cached)
        {
            return cached;
        }

        var bytes = await ReadAsync(image.Path, HomeUiParser.MaxImageBytes, ct);
        if (HashOf(bytes) != image.Sha256)
        {
            throw new InvalidDataException("Ảnh giao diện không khớp SHA-256 trong live.json.");
        }

        Directory.CreateDirectory(Path.Combine(cacheDir, "images"));
        await File.WriteAllBytesAsync(ImagePath(image), bytes, ct);
        return bytes;
    }

    public byte[]? ReadCachedImage(UiImage image)
    {
        var path = ImagePath(image);
        if (!File.Exists(path))
        {
            return null;
        }

        // A file damaged on disk counts as absent, so it is downloaded again.
        var bytes = File.ReadAllBytes(path);
        return HashOf(bytes) == image.Sha256 ? bytes : null;
    }

    private string ImagePath(UiImage image) => PathSecurity.GetSafeFullPath(cacheDir, "images/" + image.Sha256);

    private static string HashOf(byte[] bytes) => Convert.ToHexString(SHA256.HashData(bytes)).ToLowerInvariant();

    private async Task<byte[]> ReadAsync(string path, int limit, CancellationToken ct)
    {
        using var deadline = CancellationTokenSource.CreateLinkedTokenSource(ct);
        deadline.CancelAfter(TimeSpan.FromSeconds(15));
        using var response = await http.GetAsync(UpdateEndpoint.Resolve(baseUrl, path), HttpCompletionOption.ResponseHeadersRead, deadline.Token);
        response.EnsureSuccessStatusCode();
        await using var stream = await response.Content.ReadAsStreamAsync(deadline.Token);
        // One byte more than the cap is read, so a body of exactly limit bytes passes and a longer
        // one is refused without buffering the rest.
        var buffer = new byte[limit + 1];
        var read = await stream.ReadAtLeastAsync(buffer, buffer.Length, throwOnEndOfStream: false, deadline.Token);
        if (read > limit)
        {
            throw new InvalidDataException("Dữ liệu tin tức vượt kích thước cho phép.");
        }

        return buffer[..read];
    }
}
