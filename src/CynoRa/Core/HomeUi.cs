/*
 * Turns the untrusted "ui" object of the live manifest into a HomeUi record in which every field
 * is either a filtered value or null. Parse is the single entry point: it fetches sub-objects
 * through Obj, and every string goes through Text and then Clean, which drops invisible
 * characters, turns control characters into spaces and caps the length. Each section helper then
 * applies its own allow-list or range check (nav actions, colour tokens, hex colours, a 64-digit
 * lowercase hash, a relative path, layout bounds). A bad value drops only that field or entry, not
 * the whole parse.
 */
namespace CynoRa.Core;

using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using CynoRa.Core.Security;

/// <summary>
/// Giao diện trang chủ do manifest live.json mô tả (ui/home.schema.json). Mọi trường đều tùy chọn:
/// trường lạ bị bỏ qua, trường thiếu/sai thì nền tảng giữ màu và bố cục mặc định của mình.
/// </summary>
public sealed record HomeUi(
    string? Title = null,
    string? Badge = null,
    string? BoardTitle = null,
    string? TabNews = null,
    string? TabEvents = null,
    string? TabUpdates = null,
    IReadOnlyList<NavEntry>? Nav = null,
    PlayLabels? Play = null,
    RatingBadge? Rating = null,
    IReadOnlyDictionary<string, string>? Colors = null,
    UiImage? Background = null,
    UiLayout? Layout = null,
    Announcement? Announcement = null)
{
    /// <summary>
    /// Every property is null, so nothing overrides the built-in look; Parse returns this instance
    /// when the input is not a JSON object.
    /// </summary>
    public static HomeUi Default { get; } = new(null, null, null, null);
}

/// <summary>Phân tích phần "ui" của live.json ra một <see cref="HomeUi"/> THUẦN, đã lọc an toàn.</summary>
public static class HomeUiParser
{
    /// <summary>Dãy màu cho phép; khóa lạ bị bỏ qua.</summary>
    public static readonly IReadOnlyList<string> ColorTokens = new[]
    {
        "accentGold", "accentLacquer", "textPrimary", "textSecondary", "textMuted",
        "progress", "heading", "status", "title"
    };

    /// <summary>
    /// A nav entry whose non-empty action is outside this list is dropped entirely, with no
    /// fallback to its url.
    /// </summary>
    public static readonly IReadOnlyList<string> NavActions = new[] { "home", "register", "check-update" };

    /// <summary>
    /// A missing level or any other value becomes "info" in Announce.
    /// </summary>
    public static readonly IReadOnlyList<string> AnnouncementLevels = new[] { "info", "warn" };

    /// <summary>Dải kích thước bố cục được chấp nhận; ngoài dải thì giữ kích thước mặc định.</summary>
    public static readonly IReadOnlyDictionary<string, (int Min, int Max)> LayoutRanges =
        new Dictionary<string, (int, int)>
        {
            // Bounds are inclusive: bannerTop 34 or 400 is kept, while 33 or 401 becomes null.
            // Every name that Layout asks for must exist here, or the indexer throws
            // KeyNotFoundException.
            ["bannerTop"] = (34, 400),
            ["boardTop"] = (34, 400),
            ["boardWidth"] = (240, 760),
            ["boardHeight"] = (120, 420),
            ["contentRight"] = (0, 500)
        };

    /// <summary>
    /// Counts accepted entries only, so skipped or invalid items do not use up the eight slots.
    /// </summary>
    public const int MaxNav = 8;

    /// <summary>Giới hạn kích thước ảnh tải về (khớp với ui/home.schema.json).</summary>
    public const int MaxImageBytes = 8 * 1024 * 1024;

    public static HomeUi Parse(JsonElement ui)
    {
        // A missing section, a JSON null or an array all end here with all defaults.
        if (ui.ValueKind != JsonValueKind.Object)
        {
            return HomeUi.Default;
        }

        // tabs may be null; the nullable Text overload treats that as absent, so all three tab
        // labels are then null.
        var tabs = Obj(ui, "tabs");
        return new HomeUi(
            Text(ui, "title", 60),
            Text(ui, "badge", 16),
            Text(ui, "boardTitle", 40),
            Text(tabs, "news", 16),
            Text(tabs, "events", 16),
            Text(tabs, "updates", 16),
            Nav(ui),
            Play(Obj(ui, "play")),
            Rating(Obj(ui, "rating")),
            Colors(Obj(ui, "colors")),
            Background(Obj(ui, "background")),
            Layout(Obj(ui, "layout")),
            Announce(Obj(ui, "announcement")));
    }

    /// <summary>
    /// Returns the child only when both the owner and the child are JSON objects; a string or array
    /// under that name counts as absent.
    /// </summary>
    private static JsonElement? Obj(JsonElement owner, string name) =>
        owner.ValueKind == JsonValueKind.Object
        && owner.TryGetProperty(name, out var value)
        && value.ValueKind == JsonValueKind.Object
            ? value
            : null;

    /// <summary>
    /// Numbers, booleans and JSON null give null rather than being converted. Clean can still
    /// return "", for example for "   ", so callers that need content check for empty themselves.
    /// </summary>
    private static string? Text(JsonElement? owner, string name, int limit) =>
        owner is { } node
        && node.TryGetProperty(name, out var value)
        && value.ValueKind == JsonValueKind.String
            ? Clean(value.GetString(), limit)
            : null;

    /// <summary>
    /// Wraps a plain element into the nullable overload so that call sites need no cast.
    /// </summary>
    private static string? Text(JsonElement owner, string name, int limit) =>
        Text((JsonElement?)owner, name, limit);

    /// <summary>
    /// Nhãn hiển thị là dữ liệu lấy từ mạng: bỏ ký tự điều khiển/xuống dòng/ký tự vô hình (khớp
    /// schema "control": "forbidden"), rồi cắt tối đa <paramref name="limit"/> ký tự.
    /// </summary>
    public static string? Clean(string? text, int limit)
    {
        // For null input the loop runs over an empty string, so the result is "", not null.
        var value = new StringBuilder(Math.Min(text?.Length ?? 0, limit));
        foreach (var ch in text ?? "")
        {
            if (value.Length >= limit)
            {
                break;
            }

            var category = CharUnicodeInfo.GetUnicodeCategory(ch);
            if (category == UnicodeCategory.Format)
            {
                continue; // bỏ ZWSP/LTR/RTL marks — độ dài nhìn thấy của trường có giới hạn
            }

            // Controls such as CR, LF and tab, and Unicode line or paragraph separators, become a
            // space rather than vanishing, so "Hello\nworld" becomes "Hello world".
            value.Append(char.IsControl(ch)
                         || category is UnicodeCategory.LineSeparator or UnicodeCategory.ParagraphSeparator
                             ? ' '
                             : ch);
        }

        // Trim runs after the cut, so leading spaces use up the limit: limit 3 on "  ab" keeps "
        // a" and returns "a".
        return value.ToString().Trim();
    }

    private static List<NavEntry>? Nav(JsonElement ui)
    {
        // No nav key, or a non-array value, gives null; an array with no valid items gives an
        // empty list instead.
        if (!ui.TryGetProperty("nav", out var nav) || nav.ValueKind != JsonValueKind.Array)
        {
            return null;
        }

        var entries = new List<NavEntry>();
        foreach (var item in nav.EnumerateArray())
        {
            if (entries.Count == MaxNav)
            {
                break;
            }

            if (item.ValueKind != JsonValueKind.Object)
            {
                continue;
            }

            var label = Text(item, "label", 28);
            if (string.IsNullOrEmpty(label))
            {
                continue;
            }

            // When an entry has both an action and a url, only the action is considered.
            var action = Text(item, "action", 20);
            if (!string.IsNullOrEmpty(action))
            {
                if (NavActions.Contains(action))
                {
                    entries.Add(new NavEntry(label, action, null));
                }

                continue; // action lạ: mục đó bị bỏ, không rơi xuống nhánh URL
            }

            // An entry is kept only if SafeUrl returns a value for its url; otherwise it is
            // silently skipped.
            if (NewsFeedParser.SafeUrl(Text(item, "url", 512)) is { } url)
            {
                entries.Add(new NavEntry(label, null, url));
            }
        }

        return entries;
    }

    /// <summary>
    /// A play object always yields a PlayLabels, even if all seven labels are individually null.
    /// </summary>
    private static PlayLabels? Play(JsonElement? play)
    {
        if (play is not { } node)
        {
            return null;
        }

        return new PlayLabels(
            Text(node, "start", 24), Text(node, "startSub", 24),
            Text(node, "update", 24), Text(node, "updateSub", 24),
            Text(node, "busy", 24), Text(node, "busySub", 24),
            Text(node, "checking", 24));
    }

    private static RatingBadge? Rating(JsonElement? rating)
    {
        // A badge is created only when text is present; a missing caption becomes "" rather than
        // null.
        if (rating is { } node && Text(node, "text", 6) is { } text)
        {
            return new RatingBadge(text, Text(node, "caption", 14) ?? "");
        }

        return null;
    }

    /// <summary>
    /// Accepts '#' followed by exactly 6 or 8 hex digits in either case; forms like #FFF or named
    /// colours are rejected.
    /// </summary>
    private static readonly Regex Color = new(@"^#([0-9a-fA-F]{6}|[0-9a-fA-F]{8})$",
        RegexOptions.Compiled | RegexOptions.CultureInvariant);

    /// <summary>
    /// Only the keys in ColorTokens are read, so unknown keys in the JSON are never looked at; 10 is
    /// one more than '#' plus 8 digits, so a longer value fails the pattern instead of being cut.
    /// </summary>
    private static Dictionary<string, string>? Colors(JsonElement? colors)
    {
        if (colors is not { } node)
        {
            return null;
        }

        var result = new Dictionary<string, string>();
        foreach (var token in ColorTokens)
        {
            if (Text(node, token, 10) is { } value && Color.IsMatch(value))
            {
                result[token] = value;
            }
        }

        // A colors object with no valid token gives an empty dictionary, not null.
        return result;
    }

    /// <summary>
    /// Exactly 64 lowercase hex digits, the same form that InstallFolder.HashOf produces; uppercase
    /// digits are rejected.
    /// </summary>
    private static readonly Regex Hash = new("^[0-9a-f]{64}$",
        RegexOptions.Compiled | RegexOptions.CultureInvariant);

    private static UiImage? Background(JsonElement? image)
    {
        // The path must be non-empty after cleaning and the hash must match; any failure drops the
        // whole background.
        if (image is not { } node
            || Text(node, "path", 200) is not { Length: > 0 } path
            || Text(node, "sha256", 64) is not { } hash
            || !Hash.IsMatch(hash))
        {
            return null;
        }

        // Only InvalidDataException is caught here; any other exception from the path check
        // propagates out of Parse.
        try
        {
            PathSecurity.ValidateRelativePath(path);
        }
        catch (InvalidDataException)
        {
            return null; // đường dẫn đào ra ngoài gốc cài đặt: từ chối cả khối
        }

        return new UiImage(path, hash);
    }

    private static UiLayout? Layout(JsonElement? layout)
    {
        if (layout is not { } node)
        {
            return null;
        }

        // A value must be a JSON number that fits Int32 and lies within its inclusive range, so
        // 120.5 gives null. For example, boardWidth 800 exceeds 760 and becomes null, while the
        // other four values still apply.
        int? Number(string name) =>
            node.TryGetProperty(name, out var value)
            && value.ValueKind == JsonValueKind.Number
            && value.TryGetInt32(out var number)
            && number >= LayoutRanges[name].Min && number <= LayoutRanges[name].Max
                ? number
                : null;

        return new UiLayout(
            Number("bannerTop"), Number("boardTop"), Number("boardWidth"),
            Number("boardHeight"), Number("contentRight"));
    }

    private static Announcement? Announce(JsonElement? note)
    {
        // Needs non-empty text of at most 200 characters after cleaning; otherwise the whole
        // announcement is null.
        if (note is not { } node || Text(node, "text", 200) is not { Length: > 0 } text)
        {
            return null;
        }

        // Matching is exact and case-sensitive, so "WARN" falls back to "info".
        var level = Text(node, "level", 8);
        return new Announcement(
            text,
            level is not null && AnnouncementLevels.Contains(level) ? level : "info",
            NewsFeedParser.SafeUrl(Text(node, "url", 512)));
    }
}
