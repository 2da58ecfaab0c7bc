/*
 * Contract for unlocking server-side features for an account after it signs in.
 */
namespace CynoRa.Core;

/// <summary>Post-auth server-side feature unlock. It never bypasses authentication or game data integrity.</summary>
public interface IAdminServerUnlockService
{
    Task<AdminUnlockResult> UnlockAsync(string account, string password, CancellationToken ct);
}
