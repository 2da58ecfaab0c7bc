/*
 * Turns the untrusted news part of live.json into a NewsFeed. The feed sits beside version and
 * manifest: "news" and "events" arrays, "fanpageUrl", "topUpUrl" and the "ui" object that
 * HomeUiParser reads. An entry is either an object (tag, title, date, url) or a pipe-separated
 * line as NewsEntry.FromChangelogLine reads it. Every text goes through HomeUiParser.Clean and
 * every link through SafeUrl; a bad entry or link drops only itself.
 */
namespace CynoRa.Core;

using System.Text.Json;

public static class NewsFeedParser
{
    /// <summary>
    /// Chỉ nhận URL tuyệt đối http/https không kèm thông tin đăng nhập; còn lại trả về null.
    /// </summary>
    public static string? SafeUrl(string? url) =>
        Uri.TryCreate(url, UriKind.Absolute, out var uri)
        && (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp)
        && uri.UserInfo.Length == 0
            ? uri.AbsoluteUri
            : null;

    /// <summary>
    /// Throws JsonException only for bytes that are not JSON at all; a root that is not an object
    /// gives the empty feed.
    /// </summary>
    public static NewsFeed Parse(byte[] json)
    {
        using var document = JsonDocument.Parse(json);
        var root = document.RootElement;
        if (root.ValueKind != JsonValueKind.Object)
        {
            return NewsFeed.Empty;
        }

        // A missing "ui" leaves the element undefined, which Parse turns into HomeUi.Default.
        root.TryGetProperty("ui", out var ui);
        return new NewsFeed(
            Entries(root, "news"),
            Entries(root, "events"),
            SafeUrl(Text(root, "fanpageUrl", 512)),
            SafeUrl(Text(root, "topUpUrl", 512)),
            HomeUiParser.Parse(ui));
    }

    private static string? Text(JsonElement owner, string name, int limit) =>
        owner.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String
            ? HomeUiParser.Clean(value.GetString(), limit)
            : null;

    private static List<NewsEntry> Entries(JsonElement root, string name)
    {
        var entries = new List<NewsEntry>();
        if (!root.TryGetProperty(name, out var items) || items.ValueKind != JsonValueKind.Array)
        {
            return entries;
        }

        foreach (var item in items.EnumerateArray())
        {
            var entry = item.ValueKind switch
            {
                JsonValueKind.String => NewsEntry.FromChangelogLine(HomeUiParser.Clean(item.GetString(), 200)),
                JsonValueKind.Object => new NewsEntry(
                    Text(item, "tag", 16) ?? "TIN TỨC",
                    Text(item, "title", 120) ?? "",
                    Text(item, "date", 24) ?? "",
                    SafeUrl(Text(item, "url", 512))),
                _ => null
            };
            // Entries without a title are dropped, as release notes are.
            if (entry is { Title.Length: > 0 })
            {
                entries.Add(entry);
            }
        }

        return entries;
    }
}
