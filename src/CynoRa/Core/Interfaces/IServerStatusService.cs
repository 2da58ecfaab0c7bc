/*
 * Contract for checking game server reachability. It supports a one-shot probe with a timeout and
 * a background monitor that caches LastStatus and raises StatusChanged. Disposing the service is
 * part of the contract.
 */
namespace CynoRa.Core.Interfaces;

/// <summary>
/// LatencyMs carries the measured round trip, and Message is the text shown with the result.
/// </summary>
public sealed record ServerStatusInfo(bool IsOnline, long LatencyMs, string Message);

public interface IServerStatusService : IDisposable
{
    /// <summary>One-shot TCP probe. Sends no game auth or proof traffic to the server.</summary>
    Task<ServerStatusInfo> CheckAsync(string host, int port, TimeSpan timeout, CancellationToken ct);

    /// <summary>Last result of the internal low-cadence monitor, or a neutral unknown placeholder before startup.</summary>
    ServerStatusInfo LastStatus { get; }

    event EventHandler<ServerStatusInfo> StatusChanged;

    /// <summary>Single-flight cancellable TCP-only monitor. Never replaces one-shot login/register probes or sends auth bytes.</summary>
    void StartMonitoring(string host, int port, TimeSpan interval);

    void StopMonitoring();
}
