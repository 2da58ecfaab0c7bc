/*
 * Stand-in for the launcher's API server (not the real account or admin server). Its state lives
 * in the data folder under dot-prefixed names, which the static file part never serves:
 *   .accounts.json    accounts created through POST /api/register (passwords as SHA-256)
 *   .admins.json      { "<account>": { "passwordSha256": "<hex>", "gmLevel": 1, "servers": [..] } }
 *   .loginserver.txt  the admin login-server list handed out by POST /api/admin/server-list
 *   .staging-token    the token for staging/live.json, written when a staging release is published
 * Register answers {"result": ...} with the account server's texts after the checks the launcher
 * also makes; admin/server-list answers the payload in base64 with its SHA-256, or ok false.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace LauncherServer;

public sealed record RegisterRequest(
    string? Account, string? Password,
    [property: JsonPropertyName("super_password")] string? SuperPassword, string? Qq);

public sealed record UnlockRequest(string? Account, string? Password);

public sealed record Account(string PasswordSha256, string SuperPasswordSha256, string? Qq);

public sealed record Admin(string PasswordSha256, int GmLevel = 1, List<string>? Servers = null);

public static class Api
{
    private static readonly object Sync = new();
    public const string StagingLivePath = "staging/live.json";
    public const string StagingTokenFile = ".staging-token";

    public static string? StagingToken(string dataDir) =>
        File.Exists(Path.Combine(dataDir, StagingTokenFile)) ? File.ReadAllText(Path.Combine(dataDir, StagingTokenFile)) : null;

    public static void MapApi(this WebApplication app, string dataDir)
    {
        app.MapPost("/api/register", (RegisterRequest request) => Results.Json(new { result = Register(dataDir, request) }));
        app.MapPost("/api/admin/server-list", (UnlockRequest request) => Unlock(dataDir, request));
    }

    private static string Register(string dataDir, RegisterRequest request)
    {
        var problem = CheckAccount(request.Account) ?? CheckPassword(request.Password)
            ?? (string.IsNullOrEmpty(request.SuperPassword) ? "超级密码不能为空" : CheckPassword(request.SuperPassword));
        if (problem is not null)
            return problem;

        var path = Path.Combine(dataDir, ".accounts.json");
        lock (Sync)
        {
            var accounts = Read<Dictionary<string, Account>>(path) ?? new();
            if (accounts.ContainsKey(request.Account!))
                return "账号已存在";
            accounts[request.Account!] = new Account(Sha256(request.Password!), Sha256(request.SuperPassword!), request.Qq);
            File.WriteAllText(path + ".tmp", JsonSerializer.Serialize(accounts, JsonSerializerOptions.Web));
            File.Move(path + ".tmp", path, overwrite: true);
        }
        return "注册成功";
    }

    /// <summary>Same rules as the launcher's form: 5-16 characters, 0-9 and a-z only.</summary>
    private static string? CheckAccount(string? account)
    {
        if (string.IsNullOrEmpty(account)) return "账号不能为空";
        if (account.Length is < 5 or > 16) return "账号长度为5-16位";
        foreach (var ch in account)
        {
            if (ch is >= '0' and <= '9' or >= 'a' and <= 'z') continue;
            return ch is >= 'A' and <= 'Z' ? "账号不能含有大写字母" : "账号不能含有特殊字符";
        }
        return null;
    }

    private static string? CheckPassword(string? password)
    {
        if (password is null || password.Length is < 5 or > 16) return "密码长度为5-16位";
        return password.All(ch => ch is >= '0' and <= '9' or >= 'a' and <= 'z' or >= 'A' and <= 'Z')
            ? null
            : "密码不能含有特殊字符";
    }

    private static IResult Unlock(string dataDir, UnlockRequest request)
    {
        var admins = Read<Dictionary<string, Admin>>(Path.Combine(dataDir, ".admins.json")) ?? new();
        if (request.Account is null || !admins.TryGetValue(request.Account, out var admin)
            || admin.PasswordSha256 != Sha256(request.Password ?? ""))
            return Results.Json(new { ok = false, error = "Sai tài khoản hoặc mật khẩu Quản Trị Viên." }, statusCode: 401);

        var payloadPath = Path.Combine(dataDir, ".loginserver.txt");
        if (!File.Exists(payloadPath))
            return Results.Json(new { ok = false, error = "Máy chủ chưa có danh sách server quản trị." }, statusCode: 503);

        var payload = File.ReadAllBytes(payloadPath);
        var stagingVersion = Version(dataDir, StagingLivePath);
        var stagingToken = StagingToken(dataDir);
        return Results.Json(new
        {
            ok = true,
            account = request.Account,
            gm_level = admin.GmLevel,
            servers = admin.Servers ?? [],
            loginserver_b64 = Convert.ToBase64String(payload),
            sha256 = Convert.ToHexString(SHA256.HashData(payload)).ToLowerInvariant(),
            staging_available = stagingVersion != "" && stagingToken is not null,
            staging_version = stagingVersion,
            staging_token = stagingToken ?? "",
            live_version = Version(dataDir, "live.json")
        });
    }

    private static string Version(string dataDir, string livePath)
    {
        var live = Read<JsonElement>(Path.Combine(dataDir, livePath));
        return live.ValueKind == JsonValueKind.Object && live.TryGetProperty("version", out var v) ? v.GetString() ?? "" : "";
    }

    private static T? Read<T>(string path) =>
        File.Exists(path) ? JsonSerializer.Deserialize<T>(File.ReadAllText(path), JsonSerializerOptions.Web) : default;

    public static string Sha256(string text) =>
        Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
}
