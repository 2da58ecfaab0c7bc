/*
 * Stand-in for the game server's port (not the game server): a TCP listener on 127.0.0.1 that
 * accepts each connection and closes it, which is all the launcher's status probe uses.
 */
using System.Net;
using System.Net.Sockets;

namespace LauncherServer;

public static class GameServerPort
{
    /// <summary>Port 0 takes a free port; the listener's LocalEndpoint tells which.</summary>
    public static TcpListener Listen(int port)
    {
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        _ = AcceptAsync(listener);
        return listener;
    }

    private static async Task AcceptAsync(TcpListener listener)
    {
        try
        {
            while (true)
                (await listener.AcceptTcpClientAsync()).Dispose();
        }
        // Stop ends the loop.
        catch (Exception ex) when (ex is SocketException or ObjectDisposedException)
        {
        }
    }
}
