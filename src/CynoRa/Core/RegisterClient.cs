/*
 * Checks an account name and two passwords locally, then posts them as JSON to the register path
 * under a base URL and turns the server's text reply into a RegisterResult with a Vietnamese
 * message. A form that fails the local checks never reaches the network. The base URL comes from a
 * provider on each call and is joined through UpdateEndpoint.Resolve. The HttpClient either
 * belongs to the caller or comes fresh from a factory and is disposed once the call ends.
 */
using System.Net.Http.Json;
using System.Text.Json.Serialization;

namespace CynoRa.Core;

/// <summary>Client for POST register on the API origin.</summary>
public sealed class RegisterClient : Interfaces.IRegisterService
{
    private readonly Func<HttpClient> _clientFactory;
    /// <summary>
    /// False unless the factory constructor ran; when true, every client taken from _clientFactory
    /// is disposed at the end of its RegisterAsync call.
    /// </summary>
    private readonly bool _ownsClient;
    private readonly Func<string> _apiBaseUrlProvider;

    public RegisterClient(HttpClient http, Func<string> apiBaseUrlProvider)
    {
        // Caller owns this client; never dispose behind its back.
        _clientFactory = () => http;
        _apiBaseUrlProvider = apiBaseUrlProvider;
    }

    /// <summary>
    /// The factory is called once per RegisterAsync, so it must hand out a new client each time,
    /// because the previous one has already been disposed.
    /// </summary>
    public RegisterClient(Func<HttpClient> clientFactory, Func<string> apiBaseUrlProvider)
    {
        _clientFactory = clientFactory;
        _apiBaseUrlProvider = apiBaseUrlProvider;
        _ownsClient = true;
    }

    public RegisterClient(HttpClient http, string apiBaseUrl)
        : this(http, () => apiBaseUrl) { }

    /// <summary>Client pre-checks on the account form; the first rejected char decides the message.</summary>
    /// <returns>Vietnamese message, or null when account form is OK.</returns>
    public static string? ValidateAccount(string account)
    {
        if (string.IsNullOrEmpty(account)) return RegistrationText.AccountEmpty;
        // Length counts UTF-16 chars, so 4 or 17 characters fail here before any single character
        // is checked.
        if (account.Length is < 5 or > 16) return RegistrationText.AccountLength;
        foreach (char ch in account)
        {
            // Account: only 0-9 a-z.
            if (ch is >= '0' and <= '9' or >= 'a' and <= 'z') continue;
            // Reached only at the first character outside 0-9 and a-z: "abC!1" gives the uppercase
            // message and "ab!C1" the special-character message, while letters such as é count as
            // special.
            return ch is >= 'A' and <= 'Z'
                ? RegistrationText.AccountUppercase
                : RegistrationText.AccountSpecial;
        }
        return null;
    }

    /// <param name="label">Name of the password field used in the returned message.</param>
    public static string? ValidatePassword(string password, string label = RegistrationText.PasswordName)
    {
        if (string.IsNullOrEmpty(password)) return RegistrationText.PasswordEmpty(label);
        if (password.Length is < 5 or > 16) return RegistrationText.PasswordLength(label);
        foreach (char ch in password)
        {
            // Unlike accounts, passwords also accept A-Z; anything else, spaces included, gets the
            // special-character message.
            if (ch is >= '0' and <= '9' or >= 'a' and <= 'z' or >= 'A' and <= 'Z') continue;
            return RegistrationText.PasswordSpecial(label);
        }
        return null;
    }

    public async Task<RegisterResult> RegisterAsync(
        string account, string password, string superPassword, string qq,
        CancellationToken ct)
    {
        if (ValidateAccount(account) is { } accountMessage)
            return new RegisterResult(false, accountMessage);
        if (ValidatePassword(password) is { } passwordMessage)
            return new RegisterResult(false, passwordMessage);
        // The super password follows the same rules as the password; only the field name in the
        // message differs.
        if (ValidatePassword(superPassword, RegistrationText.SuperPasswordName) is { } superMessage)
            return new RegisterResult(false, superMessage);

        var request = new RegisterRequest(account, password, superPassword, qq);
        // Resolve throws for a base that is neither HTTPS nor loopback HTTP, before any request is
        // sent.
        var endpoint = UpdateEndpoint.Resolve(_apiBaseUrlProvider(), "register");

        var http = _clientFactory();
        // 15s covers the whole request, not just the connection.
        using var timeout = CancellationTokenSource.CreateLinkedTokenSource(ct);
        timeout.CancelAfter(TimeSpan.FromSeconds(15));
        try
        {
            using var response = await http.PostAsJsonAsync(endpoint, request, ManifestJson.Options, timeout.Token);
            // A non-2xx status throws here; that error and any timeout or cancellation reach the
            // caller, with only the finally block running.
            response.EnsureSuccessStatusCode();
            var result = await response.Content.ReadFromJsonAsync<ServerResult>(ManifestJson.Options, timeout.Token);
            if (string.IsNullOrEmpty(result?.Result))
                return new RegisterResult(false, RegistrationText.NoResponse);

            var raw = result.Result;
            var localized = RegistrationText.LocalizeResponse(raw);
            // Success is judged from the raw server prefix, not from the localized result, so a
            // reply mapped to PasswordChanged still counts as a failure here.
            var isSuccess = raw.StartsWith("注册成功", StringComparison.Ordinal);
            return new RegisterResult(isSuccess, localized.message) { MessageMapped = localized.mapped };
        }
        finally
        {
            if (_ownsClient) http.Dispose();
        }
    }

    private sealed record RegisterRequest(
        [property: JsonPropertyName("account")] string Account,
        [property: JsonPropertyName("password")] string Password,
        [property: JsonPropertyName("super_password")] string SuperPassword,
        [property: JsonPropertyName("qq")] [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] string? Qq);

    /// <summary>Response body; "result" carries the server's message text.</summary>
    private sealed record ServerResult(
        [property: JsonPropertyName("result")] string Result);
}
