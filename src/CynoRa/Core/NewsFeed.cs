/*
 * Builds home-screen news items from pipe-separated changelog lines and bundles news, events and
 * links into one feed.
 */
namespace CynoRa.Core;

public sealed record NewsEntry(
    string Tag,
    string Title,
    string Date,
    string? Url = null)
{
    public bool HasLink => Url is not null;

    /// <summary>
    /// A non-empty date is wrapped in brackets unless it already starts with one.
    /// </summary>
    public string DateText => Date.Length == 0
        ? ""
        : Date.StartsWith('[') ? Date : "[" + Date + "]";

    /// <summary>
    /// Three or more parts give tag, title and the last part as date, and the middle parts are
    /// dropped. Two parts read as tag and title when the first has at most 8 characters, as in
    /// HOT|Sale; otherwise they are title and date under the default tag. A single part becomes the
    /// title under the default tag.
    /// </summary>
    public static NewsEntry FromChangelogLine(string? line)
    {
        var parts = (line ?? "").Split('|');
        for (var i = 0; i < parts.Length; i++)
            parts[i] = parts[i].Trim();
        return parts.Length >= 3
            ? new NewsEntry(parts[0], parts[1], parts[^1])
            : parts.Length == 2
                ? (parts[0].Length <= 8 ? new NewsEntry(parts[0], parts[1], "") : new NewsEntry("TIN TỨC", parts[0], parts[1]))
                : new NewsEntry("TIN TỨC", parts[0], "");
    }
}

public sealed record NewsFeed(
    IReadOnlyList<NewsEntry> News,
    IReadOnlyList<NewsEntry> Events,
    string? FanpageUrl,
    string? TopUpUrl,
    HomeUi? Ui = null)
{
    public static NewsFeed Empty { get; } = new([], [], null, null, null);
}
