/*
 * One download username and password, as kept per origin by an IDownloadCredentialStore.
 */
namespace CynoRa.Core.Security;

public sealed class DownloadCredential
{
    public DownloadCredential(string username, string password)
    {
        Username = username;
        Password = password;
    }

    public string Username { get; }
    public string Password { get; }

    public bool Matches(DownloadCredential other) =>
        Username == other.Username && Password == other.Password;
}
