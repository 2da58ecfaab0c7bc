/*
 * Probes the game server by opening a TCP connection and timing it; no byte is ever sent. One
 * monitor at a time repeats the probe at a fixed interval, keeps the last result and raises
 * StatusChanged after each probe. Starting a new monitor cancels the earlier one, and a probe that
 * finishes after its monitor was cancelled is thrown away.
 */
using System.Diagnostics;
using System.Net.Sockets;
using CynoRa.Core.Interfaces;

namespace CynoRa.Core.Services;

public sealed class ServerStatusService : IServerStatusService
{
    private readonly object _sync = new();
    private CancellationTokenSource? _monitor;

    public ServerStatusInfo LastStatus { get; private set; } = new(false, 0, "Đang đo ping...");

    public event EventHandler<ServerStatusInfo>? StatusChanged;

    public async Task<ServerStatusInfo> CheckAsync(string host, int port, TimeSpan timeout, CancellationToken ct)
    {
        using var deadline = CancellationTokenSource.CreateLinkedTokenSource(ct);
        deadline.CancelAfter(timeout);
        using var client = new TcpClient();
        var watch = Stopwatch.StartNew();
        try
        {
            await client.ConnectAsync(host, port, deadline.Token);
            return new ServerStatusInfo(true, watch.ElapsedMilliseconds, $"Ping: {watch.ElapsedMilliseconds} ms");
        }
        // A refused connection, an unknown or empty host and this probe's own timeout all read as
        // offline; cancellation through ct reaches the caller.
        catch (Exception ex) when (ex is SocketException or ArgumentException
                                   || ex is OperationCanceledException && !ct.IsCancellationRequested)
        {
            return new ServerStatusInfo(false, -1, "Máy chủ không phản hồi");
        }
    }

    public void StartMonitoring(string host, int port, TimeSpan interval)
    {
        var monitor = new CancellationTokenSource();
        lock (_sync)
        {
            _monitor?.Cancel();
            _monitor = monitor;
        }
        _ = MonitorAsync(host, port, interval, monitor.Token);
    }

    private async Task MonitorAsync(string host, int port, TimeSpan interval, CancellationToken ct)
    {
        try
        {
            while (true)
            {
                // Each probe may take at most one interval, so probes never overlap.
                var status = await CheckAsync(host, port, interval, ct);
                ct.ThrowIfCancellationRequested();
                LastStatus = status;
                StatusChanged?.Invoke(this, status);
                await Task.Delay(interval, ct);
            }
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
        }
    }

    public void StopMonitoring()
    {
        lock (_sync)
        {
            _monitor?.Cancel();
            _monitor = null;
        }
    }

    public void Dispose() => StopMonitoring();
}
