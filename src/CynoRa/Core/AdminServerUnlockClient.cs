/*
 * Authenticates an administrator against the update server and returns a server-list payload only
 * after its size and SHA-256 digest match what the server sent. It also keeps one download session
 * per origin, checks that every configured URL shares the base URL's origin, matches relative
 * paths against simple wildcard patterns, and recognises I/O errors raised when antivirus software
 * blocks a file. The admin unlock flow runs in a fixed order: validate the input locally, resolve
 * the endpoint, insist on HTTPS or loopback, post JSON under a 12-second limit linked to the
 * caller's token, and verify the reply. Every expected failure becomes an unsuccessful result
 * carrying a message, not an exception.
 */
using System;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;

namespace CynoRa.Core;

/// <summary>Per-origin download sessions, optionally requiring credentials.</summary>
public sealed class DownloadAccess
{
    /// <summary>
    /// Handed to every session this class creates, so all origins share one credential store.
    /// </summary>
    private CynoRa.Core.Security.IDownloadCredentialStore _store;
    private bool _requireCredentials;
    /// <summary>
    /// Keyed by the origin's AbsoluteUri, so base URLs that resolve to the same origin share one
    /// session; read and written only under _sync.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<string, CynoRa.Core.Security.DownloadSession> _sessions = new();
    private readonly object _sync = new();

    public DownloadAccess(
        CynoRa.Core.Security.IDownloadCredentialStore store,
        bool requireCredentials = true)
    {
        _store = store;
        _requireCredentials = requireCredentials;
    }

    public static DownloadAccess ForLauncher(CynoRa.Core.Security.IDownloadCredentialStore store)
        => new(store, requireCredentials: false);

    public bool LoginEnabled => _requireCredentials;

    public event EventHandler<Uri>? AuthenticationRequired;

    public CynoRa.Core.Security.DownloadSession For(string baseUrl)
    {
        var origin = CynoRa.Core.Security.DownloadOrigin.Of(baseUrl);
        // Holding the lock across lookup and insert keeps two concurrent callers from each
        // creating a session for one origin, which would make the second Add throw.
        lock (_sync) {
            if (!_sessions.TryGetValue(origin.AbsoluteUri, out var session)) {
                // The session keeps the baseUrl of the first call for this origin; later calls
                // with another URL on the same origin get this same instance back.
                session = new CynoRa.Core.Security.DownloadSession(
                    baseUrl, _store, requireCredentials: _requireCredentials);
                // Subscribed only when the session is created, so each session forwards its event
                // once, tagged with its origin.
                session.AuthenticationRequired += (_, _) => AuthenticationRequired?.Invoke(this, origin);
                _sessions.Add(origin.AbsoluteUri, session);
            }
            return session;
        }
    }

    /// <summary>Central origin gate — call before any file network.</summary>
    public static void ValidateEndpoints(LauncherConfig config)
    {
        // Each of the three configured URLs must pass Validate, carry no query and be accepted by
        // Require against the BaseUrl origin; the first failure throws and stops the loop.
        var baseOrigin = CynoRa.Core.Security.DownloadOrigin.Of(config.BaseUrl);
        foreach (var raw in new[] { config.BaseUrl, config.ApiBaseUrl, config.LauncherFeedUrl }) {
            var uri = CynoRa.Core.Security.DownloadOrigin.Validate(raw);
            if (uri.Query.Length != 0)
                throw new System.IO.InvalidDataException("URL cấu hình không được chứa query.");
            CynoRa.Core.Security.DownloadOrigin.Require(baseOrigin, uri);
        }
    }
}

/// <summary>Minimal glob (<c>*</c>, <c>**</c>) relevant to repair prefixes.</summary>
public static class GlobMatcher
{
    public static bool IsMatch(string relativePosixPath, System.Collections.Generic.IReadOnlyList<string> patterns)
    {
        // Returns on the first matching pattern, so order only affects speed; an empty pattern
        // list always gives false.
        foreach (var pattern in patterns)
        {
            if (ToRegex(pattern).IsMatch(relativePosixPath))
                return true;
        }
        return false;
    }

    private static Regex ToRegex(string pattern)
    {
        // Anchored with ^ and $, so a pattern has to match the whole path, not a substring.
        var sb = new System.Text.StringBuilder("^");
        for (var i = 0; i < pattern.Length; i++)
        {
            if (pattern[i] == '*' && i + 1 < pattern.Length && pattern[i + 1] == '*')
            {
                sb.Append(".*");
                i++;
                continue;
            }
            if (pattern[i] == '*')
            {
                sb.Append(@"[^/]*");
                continue;
            }
            // Every other character is escaped, so '.' and '?' match only themselves.
            sb.Append(Regex.Escape(pattern[i].ToString()));
        }
        sb.Append('$');
        // A new regex is built on every call to IsMatch, once per pattern.
        return new Regex(sb.ToString(), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    }
}

/// <summary>
/// Antivirus block detection. A file blocked by antivirus software surfaces
/// as an IOException carrying a Win32 HRESULT of 225 or 226.
/// Deliberately does NOT match <c>UnauthorizedAccessException</c> (plain ACL denial)
/// so normal "access denied" permission errors still surface as real errors.
/// </summary>
public sealed class FileBlockedBySecurityException : System.IO.IOException
{
    /// <summary>
    /// Holds the full list, while the message names at most five paths.
    /// </summary>
    public System.Collections.Generic.IReadOnlyList<string> Paths { get; }

    public FileBlockedBySecurityException(System.Collections.Generic.IReadOnlyList<string> paths, System.Exception? inner = null)
        : base(BuildMessage(paths), inner)
    {
        Paths = paths;
    }

    private static string BuildMessage(System.Collections.Generic.IReadOnlyList<string> paths)
    {
        // With seven paths, the first five are joined by ", " and " và 2 file khác" is appended.
        var list = string.Join(", ", System.Linq.Enumerable.Take(paths, 5)) + (paths.Count > 5 ? $" và {paths.Count - 5} file khác" : "");
        return $"Phần mềm diệt virus (thường là Windows Defender) đã chặn hoặc cách ly: {list}. " +
               "Các file còn lại đã được cập nhật, nhưng bản game chỉ hoàn tất khi các file này ghi được vào máy. " +
               "Xem Windows Security > Virus & threat protection > Protection history; chỉ cho phép thư mục game nếu bạn tin các file đó, " +
               "hoặc nhờ người phát hành bỏ chúng khỏi bản phát hành.";
    }

    /// <summary>
    /// The high 16 bits must equal 0x8007, the HRESULT form of a Win32 error, and the low 16 bits
    /// then hold the Win32 code; any IOException subtype qualifies.
    /// </summary>
    public static bool IsVirusBlock(System.Exception error)
        => error is System.IO.IOException &&
           ((error.HResult & unchecked((int)0xFFFF0000)) == unchecked((int)0x80070000)) &&
           (error.HResult & 0xFFFF) is 225 or 226;
}

/// <summary>
/// Admin-gated server unlock. GM validity is decided exclusively by the launcher's
/// update server.
/// </summary>
public sealed class AdminServerUnlockClient : IAdminServerUnlockService
{
    /// <summary>
    /// Decoded payloads must fall within 96 to 65,536 bytes inclusive.
    /// </summary>
    private const int MinEncryptedHeaderBytes = 96;
    private const int MaxPayloadBytes = 65_536;
    /// <summary>
    /// Called once per UnlockAsync; when _ownsClient is true, that client is disposed at the end of
    /// the call.
    /// </summary>
    private readonly Func<System.Net.Http.HttpClient> _clientFactory;
    private readonly bool _ownsClient;
    /// <summary>
    /// Read on every attempt, so a changed API base URL applies to the next unlock.
    /// </summary>
    private readonly Func<string> _apiBaseUrlProvider;

    /// <summary>
    /// Allows 3 to 32 ASCII letters, digits, underscores or hyphens, checked after trimming.
    /// </summary>
    private static readonly Regex AccountPattern = new(@"^[A-Za-z0-9_-]{3,32}$", RegexOptions.Compiled);

    public AdminServerUnlockClient(Func<System.Net.Http.HttpClient> clientFactory, Func<string> apiBaseUrlProvider, bool ownsClient = true)
    {
        _clientFactory = clientFactory;
        _apiBaseUrlProvider = apiBaseUrlProvider;
        _ownsClient = ownsClient;
    }

    public async System.Threading.Tasks.Task<AdminUnlockResult> UnlockAsync(string account, string password, System.Threading.CancellationToken ct)
    {
        // A null account becomes empty and fails the pattern. The password is never trimmed and
        // must be 1 to 64 characters long.
        var acc = (account ?? "").Trim();
        var pwd = password ?? "";
        if (!AccountPattern.IsMatch(acc))
            return new AdminUnlockResult(false, "Tài khoản không hợp lệ (3–32 ký tự không dấu).");
        if (pwd.Length is 0 or > 64)
            return new AdminUnlockResult(false, "Vui lòng nhập mật khẩu Quản Trị Viên.");

        Uri endpoint;
        // Any exception from the provider or from Resolve becomes one fixed failure result.
        try { endpoint = UpdateEndpoint.Resolve(_apiBaseUrlProvider(), "admin/server-list"); }
        catch (Exception) { return new AdminUnlockResult(false, "Địa chỉ API xác thực không hợp lệ."); }
        // Plain HTTP is allowed only for loopback hosts, so credentials never leave the machine
        // unencrypted.
        if (!endpoint.Scheme.Equals("https", StringComparison.OrdinalIgnoreCase) && !endpoint.IsLoopback)
            return new AdminUnlockResult(false, "Từ chối gửi thông tin Quản Trị qua kết nối không mã hóa (chỉ cho phép HTTPS).");

        var http = _clientFactory();
        // Linked to ct, so caller cancellation also cancels the request; the 12-second timer
        // applies only to this linked source.
        using var timeout = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(ct);
        try
        {
            timeout.CancelAfter(TimeSpan.FromSeconds(12));
            var body = new UnlockRequest(acc, pwd);
            using var resp = await http.PostAsJsonAsync(endpoint, body, ManifestJson.Options, timeout.Token);
            var text = await resp.Content.ReadAsStringAsync(timeout.Token);
            UnlockResponse? parsed = null;
            // Malformed JSON leaves parsed null, and the next check treats that as a failure.
            try { parsed = JsonSerializer.Deserialize<UnlockResponse>(text, ManifestJson.Options); } catch { /* fall through */ }

            if (!resp.IsSuccessStatusCode || parsed is null || !parsed.Ok)
            {
                // The server's error text wins; without it the message shows the status code, such
                // as "HTTP 401".
                var msg = !string.IsNullOrWhiteSpace(parsed?.Error)
                    ? parsed!.Error!
                    : $"Xác thực thất bại (HTTP {(int)resp.StatusCode}).";
                return new AdminUnlockResult(false, msg);
            }
            // A reply with ok true still fails unless it includes both the payload and its digest.
            if (string.IsNullOrWhiteSpace(parsed.LoginServerB64) || string.IsNullOrWhiteSpace(parsed.Sha256))
                return new AdminUnlockResult(false, "Máy chủ trả về dữ liệu danh sách server không đầy đủ.");

            byte[] payload;
            try { payload = Convert.FromBase64String(parsed.LoginServerB64); }
            catch (FormatException) { return new AdminUnlockResult(false, "Dữ liệu danh sách máy chủ bị lỗi định dạng."); }
            if (payload.Length is < MinEncryptedHeaderBytes or > MaxPayloadBytes)
                return new AdminUnlockResult(false, "Kích thước dữ liệu danh sách máy chủ bất thường.");

            // ToHexString gives uppercase hex, so the server's digest is trimmed and compared
            // ignoring case.
            var actual = Convert.ToHexString(SHA256.HashData(payload));
            if (!actual.Equals(parsed.Sha256.Trim(), StringComparison.OrdinalIgnoreCase))
            {
                // Zeroed before returning, so rejected bytes do not stay in memory.
                Array.Clear(payload);
                return new AdminUnlockResult(false, "Kiểm tra toàn vẹn SHA-256 thất bại — hủy mở khóa để đảm bảo an toàn.");
            }

            // A missing list becomes empty, a blank account falls back to the trimmed input, and
            // missing version or token strings become "".
            var servers = parsed.Servers ?? new System.Collections.Generic.List<string>();
            return new AdminUnlockResult(true,
                "Xác thực Quản Trị Viên thành công!",
                Account: string.IsNullOrWhiteSpace(parsed.Account) ? acc : parsed.Account,
                GmLevel: parsed.GmLevel,
                Servers: servers,
                LoginServerBytes: payload,
                StagingAvailable: parsed.StagingAvailable,
                StagingVersion: parsed.StagingVersion ?? "",
                LiveVersion: parsed.LiveVersion ?? "",
                StagingToken: parsed.StagingToken ?? "");
        }
        catch (OperationCanceledException) when (!ct.IsCancellationRequested)
        {
            // The filter catches only this method's own timeout; cancellation requested through ct
            // propagates to the caller.
            return new AdminUnlockResult(false, "Hết thời gian chờ máy chủ xác thực (12s). Vui lòng thử lại.");
        }
        catch (System.Net.Http.HttpRequestException)
        {
            // Connection failures land here; non-success status codes do not throw and are handled
            // above.
            return new AdminUnlockResult(false, "Không thể kết nối tới máy chủ xác thực HTTPS.");
        }
        finally
        {
            // Runs on every path, including the early failure returns inside the try block.
            if (_ownsClient) http.Dispose();
        }
    }

    /// <summary>
    /// The explicit names fix the wire keys whatever naming policy ManifestJson.Options uses.
    /// </summary>
    private sealed record UnlockRequest([property: JsonPropertyName("account")] string Account, [property: JsonPropertyName("password")] string Password);

    /// <summary>
    /// Keys missing from the reply keep their defaults, so an absent "ok" reads as false and the
    /// attempt fails.
    /// </summary>
    private sealed class UnlockResponse
    {
        [JsonPropertyName("ok")] public bool Ok { get; set; }
        [JsonPropertyName("error")] public string? Error { get; set; }
        [JsonPropertyName("account")] public string? Account { get; set; }
        [JsonPropertyName("gm_level")] public int GmLevel { get; set; }
        [JsonPropertyName("servers")] public System.Collections.Generic.List<string>? Servers { get; set; }
        [JsonPropertyName("loginserver_b64")] public string? LoginServerB64 { get; set; }
        [JsonPropertyName("sha256")] public string? Sha256 { get; set; }
        [JsonPropertyName("staging_available")] public bool StagingAvailable { get; set; }
        [JsonPropertyName("staging_version")] public string? StagingVersion { get; set; }
        [JsonPropertyName("live_version")] public string? LiveVersion { get; set; }
        [JsonPropertyName("staging_token")] public string? StagingToken { get; set; }
    }
}

/// <summary>Result of an admin unlock attempt validated by the launcher server.</summary>
public sealed record AdminUnlockResult(
    bool Success,
    string Message,
    string Account = "",
    int GmLevel = 0,
    System.Collections.Generic.IReadOnlyList<string>? Servers = null,
    byte[]? LoginServerBytes = null,
    bool StagingAvailable = false,
    string StagingVersion = "",
    string LiveVersion = "",
    string StagingToken = "");

/// <summary>One navigation entry: label, action and target URL.</summary>
public sealed record NavEntry(string Label, string Action, string Url);
