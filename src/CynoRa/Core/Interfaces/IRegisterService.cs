/*
 * Contract for creating a game account, returning a RegisterResult, cancellable.
 */
namespace CynoRa.Core.Interfaces;

public interface IRegisterService
{
    Task<RegisterResult> RegisterAsync(
        string account,
        string password,
        string superPassword,
        string? qq,
        CancellationToken ct);
}
