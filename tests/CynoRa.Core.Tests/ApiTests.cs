/*
 * Register, admin unlock and news through the launcher's own clients, against the stand-in
 * launcher server started in-process on a data folder of its own.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using CynoRa.Core;
using CynoRa.Core.Security;
using LauncherServer;
using Microsoft.AspNetCore.Builder;

namespace CynoRa.Core.Tests;

/// <summary>
/// xUnit makes a new instance for each test, so every test starts its own server on its own temp
/// folder through InitializeAsync and loses both in DisposeAsync.
/// </summary>
public sealed class ApiTests : IAsyncLifetime
{
    private readonly DirectoryInfo _data = Directory.CreateTempSubdirectory("cynora-api-");
    private WebApplication _server = null!;
    private string _baseUrl = "";
    /// <summary>
    /// Counts the calls to NewClient, so a test can tell whether a client was asked for at all, not
    /// only whether a request failed.
    /// </summary>
    private int _clients;
    /// <summary>
    /// Created on the first NewClient call and then kept, so a test can subscribe to the same
    /// DownloadAccess that handed out its clients.
    /// </summary>
    private DownloadAccess? _access;

    /// <summary>
    /// Appends "api" with no separator, so it relies on the base URL from StartAsync ending in a
    /// slash.
    /// </summary>
    private string ApiUrl => _baseUrl + "api";

    public async Task InitializeAsync() =>
        (_server, _baseUrl) = await LauncherServerHost.StartAsync(new ServerOptions(0, _data.FullName));

    public async Task DisposeAsync()
    {
        // The folder is the server's data folder, so it is deleted only after the server has been
        // disposed.
        await _server.DisposeAsync();
        _data.Delete(recursive: true);
    }

    /// <summary>As the launcher hands them out: from its download session for the server's origin.</summary>
    private HttpClient NewClient(HttpMessageHandler? handler = null)
    {
        _clients++;
        _access ??= DownloadAccess.ForLauncher(new WindowsCredentialStore(Path.Combine(_data.FullName, "cred")));
        // A client with a test handler skips the download session but is still counted in
        // _clients.
        return handler is null ? _access.For(_baseUrl).CreateClient() : new HttpClient(handler);
    }

    /// <summary>
    /// The name may contain a subfolder, such as "ui/bg.png", but that folder must already exist,
    /// which is why the news test creates "ui" first.
    /// </summary>
    private void WriteData(string name, byte[] bytes) => File.WriteAllBytes(Path.Combine(_data.FullName, name), bytes);

    /// <summary>
    /// Gives the lowercase hex of the bytes' SHA-256, not of the bytes, so Hex([1]) is a
    /// well-formed digest that matches no image.
    /// </summary>
    private static string Hex(byte[] bytes) => Convert.ToHexString(SHA256.HashData(bytes)).ToLowerInvariant();

    [Fact]
    public async Task RegisterCreatesAccountOnceAndLocalChecksNeverReachServer()
    {
        // Both factories are lambdas, so every RegisterAsync call that reaches the network asks
        // for a new client and raises _clients.
        var client = new RegisterClient(() => NewClient(), () => ApiUrl);

        var created = await client.RegisterAsync("player01", "Secret12", "Super123", null, CancellationToken.None);
        Assert.Equal((true, RegistrationText.RegistrationSucceeded, true), (created.Success, created.Message, created.MessageMapped));
        Assert.Contains("\"player01\"", File.ReadAllText(Path.Combine(_data.FullName, ".accounts.json")));

        var again = await client.RegisterAsync("player01", "Other123", "Super123", null, CancellationToken.None);
        Assert.Equal((false, "Tài khoản đã tồn tại"), (again.Success, again.Message));

        var local = await client.RegisterAsync("Player02", "Secret12", "Super123", null, CancellationToken.None);
        Assert.Equal((false, RegistrationText.AccountUppercase), (local.Success, local.Message));
        // Two clients for three calls: the uppercase name in the third call is refused before any
        // client is requested.
        Assert.Equal(2, _clients);
    }

    private AdminServerUnlockClient UnlockClient(HttpMessageHandler? handler = null, string? apiUrl = null) =>
        new(() => NewClient(handler), () => apiUrl ?? ApiUrl);

    private byte[] SetUpAdmin()
    {
        // The same line eight times, with non-ASCII text, so the byte comparison below checks that
        // the payload arrives unchanged, byte for byte.
        var payload = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("Server Quản Trị|127.0.0.1|5733\n", 8)));
        WriteData(".loginserver.txt", payload);
        // The hash comes from the server's own Api.Sha256, so the stored value matches what the
        // server computes for "AdminPass1". The $$$ raw string takes its interpolations in triple
        // braces and keeps the JSON braces literal.
        WriteData(".admins.json", Encoding.UTF8.GetBytes($$$"""{"gm01":{"passwordSha256":"{{{LauncherServer.Api.Sha256("AdminPass1")}}}","gmLevel":3}}"""));
        return payload;
    }

    [Fact]
    public async Task AdminUnlockReturnsCheckedPayloadOrTheServersError()
    {
        var payload = SetUpAdmin();

        var ok = await UnlockClient().UnlockAsync("gm01", "AdminPass1", CancellationToken.None);
        Assert.True(ok.Success, ok.Message);
        Assert.Equal(payload, ok.LoginServerBytes);
        Assert.Equal(("gm01", 3), (ok.Account, ok.GmLevel));

        // The server's 401 is the admin's answer, not a call to sign in for downloads again.
        var signInAsked = false;
        // _access is already set, because the unlock above went through NewClient.
        _access!.AuthenticationRequired += (_, _) => signInAsked = true;
        var wrong = await UnlockClient().UnlockAsync("gm01", "nope", CancellationToken.None);
        Assert.Equal((false, "Sai tài khoản hoặc mật khẩu Quản Trị Viên."), (wrong.Success, wrong.Message));
        Assert.False(signInAsked);
    }

    /// <summary>Changes the digest in the server's answer on its way to the client.</summary>
    private sealed class TamperDigest() : DelegatingHandler(new HttpClientHandler())
    {
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
        {
            var response = await base.SendAsync(request, ct);
            var text = Regex.Replace(await response.Content.ReadAsStringAsync(ct), "\"sha256\":\"[0-9a-f]+\"", $"\"sha256\":\"{new string('0', 64)}\"");
            response.Content = new StringContent(text, Encoding.UTF8, "application/json");
            return response;
        }
    }

    [Fact]
    public async Task AdminUnlockRefusesBadDigestAndPlainHttpToRemoteHost()
    {
        SetUpAdmin();

        var tampered = await UnlockClient(new TamperDigest()).UnlockAsync("gm01", "AdminPass1", CancellationToken.None);
        Assert.False(tampered.Success);
        Assert.Contains("SHA-256", tampered.Message);
        Assert.Null(tampered.LoginServerBytes);

        // If the plain-HTTP call to a remote host is refused before any client is built, the count
        // stays where it is.
        var sent = _clients;
        var plain = await UnlockClient(apiUrl: "http://example.com/api").UnlockAsync("gm01", "AdminPass1", CancellationToken.None);
        Assert.False(plain.Success);
        Assert.Equal(sent, _clients);
    }

    [Fact]
    public async Task NewsFeedIsParsedCachedAndImagesCheckedByHash()
    {
        var image = Encoding.UTF8.GetBytes("background bytes");
        Directory.CreateDirectory(Path.Combine(_data.FullName, "ui"));
        WriteData("ui/bg.png", image);
        // Mixed news items: an object, a tag|title|date string, a number and an object with an
        // empty title. The number and the empty title are dropped, and the event's javascript URL
        // and the fanpage URL with user info come back null.
        WriteData("live.json", Encoding.UTF8.GetBytes($$$"""
            {"version":"1.0.0","manifest":"releases/1.0.0/manifest.json",
             "news":[{"tag":"HOT","title":"Máy chủ mới","date":"01/12","url":"https://example.com/a"},
                     "SỰ KIỆN|Đua top|05/12", 42, {"title":""}],
             "events":[{"title":"Lễ hội","url":"javascript:alert(1)"}],
             "fanpageUrl":"https://user:pw@example.com/", "topUpUrl":"https://example.com/nap",
             "ui":{"title":"WELNORO","background":{"path":"ui/bg.png","sha256":"{{{Hex(image)}}}"}}
            }
            """));
        var cache = Path.Combine(_data.FullName, "cache");
        using var http = UpdateEndpoint.CreateClient();

        var feed = await new HttpNewsSource(http, _baseUrl, cache).GetAsync(CancellationToken.None);
        // A second instance on the same cache folder reads what the first one stored, so the cache
        // is on disk. ReadCached may return null, hence the ! below.
        var cached = new HttpNewsSource(http, _baseUrl, cache).ReadCached();
        // The fresh feed and the cached one must parse to the same values.
        foreach (var read in new[] { feed, cached! })
        {
            Assert.Equal([new NewsEntry("HOT", "Máy chủ mới", "01/12", "https://example.com/a"), new NewsEntry("SỰ KIỆN", "Đua top", "05/12")], read.News);
            // The event has no tag, so the expected entry carries the tag "TIN TỨC" and an empty
            // date, and its URL is null.
            Assert.Equal([new NewsEntry("TIN TỨC", "Lễ hội", "", null)], read.Events);
            Assert.Equal((null, "https://example.com/nap", "WELNORO"), (read.FanpageUrl, read.TopUpUrl, read.Ui?.Title));
        }

        var source = new HttpNewsSource(http, _baseUrl, cache);
        Assert.Equal(image, await source.GetImageAsync(feed.Ui!.Background!, CancellationToken.None));
        // After the download, the image is read from the cache and must be the same bytes.
        Assert.Equal(image, source.ReadCachedImage(feed.Ui.Background!));
        // Asking with a digest that doesn't match the stored image throws InvalidDataException,
        // even though a file for that path is already cached.
        await Assert.ThrowsAsync<InvalidDataException>(() => source.GetImageAsync(new UiImage("ui/bg.png", Hex([1])), CancellationToken.None));
    }
}
