/*
 * Contract for storing, reading and conditionally removing one download credential per origin.
 */
namespace CynoRa.Core.Security;

/// <summary>Per-origin Windows/user-scoped store. Tests may use an isolated implementation.</summary>
public interface IDownloadCredentialStore
{
    DownloadCredential? Read(Uri origin);
    void Write(Uri origin, DownloadCredential credential);
    void Remove(Uri origin, DownloadCredential? expected = null);
}
