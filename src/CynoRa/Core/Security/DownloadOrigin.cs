/*
 * Reduces URLs to their origin (scheme://host:port/) and checks that every configured endpoint is
 * an allowed download origin: HTTPS, or HTTP only on loopback, with no user info or fragment.
 */
namespace CynoRa.Core.Security;

public static class DownloadOrigin
{
    public static Uri Of(string url)
    {
        var uri = new Uri(url, UriKind.Absolute);
        return new UriBuilder(uri.Scheme, uri.Host, uri.Port).Uri;
    }

    public static Uri Validate(string? raw)
    {
        if (!Uri.TryCreate(raw, UriKind.Absolute, out var uri) ||
            uri.Scheme != "https" && !(uri.Scheme == "http" && uri.IsLoopback) ||
            uri.UserInfo.Length != 0 || uri.Fragment.Length != 0)
            throw new InvalidDataException("URL tải cần HTTPS (HTTP chỉ dành cho localhost), không kèm thông tin đăng nhập.");
        return uri;
    }

    public static void Require(Uri baseOrigin, Uri uri)
    {
        if (!Same(baseOrigin, uri))
            throw new InvalidDataException($"URL {uri} không cùng origin với {baseOrigin}.");
    }

    public static bool Same(Uri a, Uri b) =>
        Of(a.AbsoluteUri).AbsoluteUri == Of(b.AbsoluteUri).AbsoluteUri;
}
