/*
 * Hands out HTTP clients for one download origin. A client is set up as UpdateEndpoint.CreateClient
 * sets one up; when the origin requires credentials it sends the stored one (HTTP Basic) to that
 * origin only, and a 401 or 403 reply raises AuthenticationRequired so the launcher can ask again.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text;

namespace CynoRa.Core.Security;

public sealed class DownloadSession
{
    private readonly Uri _origin;
    private readonly IDownloadCredentialStore _store;
    private readonly bool _requireCredentials;

    public DownloadSession(string baseUrl, IDownloadCredentialStore store, bool requireCredentials)
    {
        _origin = DownloadOrigin.Of(baseUrl);
        _store = store;
        _requireCredentials = requireCredentials;
    }

    public event EventHandler? AuthenticationRequired;

    public bool HasCredential => !_requireCredentials || _store.Read(_origin) is not null;

    public HttpClient CreateClient()
    {
        var credential = _requireCredentials ? _store.Read(_origin) : null;
        var handler = new SessionHandler(this, credential) { InnerHandler = new HttpClientHandler { AllowAutoRedirect = false } };
        return new HttpClient(handler) { Timeout = Timeout.InfiniteTimeSpan };
    }

    public void Forget() => _store.Remove(_origin);

    private sealed class SessionHandler(DownloadSession session, DownloadCredential? credential) : DelegatingHandler
    {
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
        {
            if (credential is not null && request.RequestUri is not null && DownloadOrigin.Same(request.RequestUri, session._origin))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic",
                    Convert.ToBase64String(Encoding.UTF8.GetBytes($"{credential.Username}:{credential.Password}")));
            }
            var response = await base.SendAsync(request, ct);
            if (session._requireCredentials && response.StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden)
                session.AuthenticationRequired?.Invoke(session, EventArgs.Empty);
            return response;
        }
    }
}
