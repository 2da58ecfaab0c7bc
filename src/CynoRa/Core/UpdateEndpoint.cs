/*
 * Builds request URLs on the update or API origin and creates the HttpClient setup used for them.
 */
using System.IO;

namespace CynoRa.Core;

/// <summary>
/// Runtime updater origin: URL joining and the HttpClient factory.
/// </summary>
public static class UpdateEndpoint
{
    /// <summary>
    /// Joins <paramref name="relative"/> onto the base URL. A trailing slash is added so any
    /// sub-path in the base is kept. HTTPS is required; plain HTTP is allowed only on loopback.
    /// </summary>
    public static Uri Resolve(string baseUrl, string relative)
    {
        // A base of .../api or .../api// becomes .../api/, so joining "register" gives
        // .../api/register; without the slash the join would replace the api segment.
        var baseUri = new Uri(baseUrl.TrimEnd('/') + "/", UriKind.Absolute);
        // && binds tighter than ||, so only the scheme test allows loopback HTTP; credentials, a
        // query or a fragment in the base are rejected for any scheme.
        if (baseUri.Scheme != "https" && !(baseUri.Scheme == "http" && baseUri.IsLoopback)
            || baseUri.UserInfo.Length != 0 || baseUri.Query.Length != 0 || baseUri.Fragment.Length != 0)
            throw new InvalidDataException("Máy chủ tải cần HTTPS; HTTP chỉ dành cho localhost.");
        Security.PathSecurity.ValidateRelativePath(relative);
        return new Uri(baseUri, relative);
    }

    /// <summary>
    /// HttpClient ships with a 100 s default timeout; it is disabled here so each caller
    /// bounds its requests with its own CancellationToken.
    /// </summary>
    public static HttpClient CreateClient()
    {
        // With redirects off, a 3xx reply comes back to the caller as the response instead of
        // being followed.
        var handler = new HttpClientHandler { AllowAutoRedirect = false };
        var http = new HttpClient(handler);
        http.Timeout = System.Threading.Timeout.InfiniteTimeSpan;
        return http;
    }
}
