/*
 * Outcome of a registration attempt: whether the server accepted it and the Vietnamese message to
 * show. MessageMapped tells whether the server's reply was one RegistrationText knows.
 */
namespace CynoRa.Core;

public sealed record RegisterResult(bool Success, string Message)
{
    /// <summary>
    /// False for local form errors and for replies LocalizeResponse did not recognise.
    /// </summary>
    public bool MessageMapped { get; init; }
}
