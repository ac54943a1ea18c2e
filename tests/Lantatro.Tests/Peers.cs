// Peers of the tests on 127.0.0.1: an echo server, a CONNECT tunnel that checks a token, and a
// reporter that records what a ProxyListener tells.
using Lantatro.NetProxy.Listeners;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Lantatro.Tests;

public static class Peers
{
    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>Accepts clients on a free port and hands each to the handler.</summary>
    public static IPEndPoint Serve(Func<NetworkStream, Task> handler)
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        _ = Task.Run(async () =>
        {
            while (true)
            {
                var client = await listener.AcceptTcpClientAsync();
                _ = Task.Run(async () =>
                {
                    using (client)
                    {
                        try { await handler(client.GetStream()); } catch (IOException) { }
                    }
                });
            }
        });
        return (IPEndPoint)listener.LocalEndpoint;
    }

    public static IPEndPoint Echo() => Serve(stream => stream.CopyToAsync(stream));

    /// <summary>Answers CONNECT with 200 and relays when the bearer token fits, else 403.</summary>
    public static IPEndPoint Tunnel(string token) => Serve(async stream =>
    {
        var header = await ReadHeaderAsync(stream);
        var target = header.Split(' ')[1].Split(':');
        if (!header.Contains($"Proxy-Authorization: Bearer {token}\r\n"))
        {
            await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 403 Forbidden\r\n\r\n"));
            return;
        }
        using var upstream = new TcpClient();
        await upstream.ConnectAsync(target[0], int.Parse(target[1]));
        await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection Established\r\n\r\n"));
        await Task.WhenAny(stream.CopyToAsync(upstream.GetStream()), upstream.GetStream().CopyToAsync(stream));
    });

    public static async Task<string> ReadHeaderAsync(Stream stream)
    {
        var header = new StringBuilder();
        var one = new byte[1];
        while (!header.ToString().EndsWith("\r\n\r\n") && await stream.ReadAsync(one) > 0)
        {
            header.Append((char)one[0]);
        }
        return header.ToString();
    }

    public static async Task<byte[]> ReadAsync(Stream stream, int count)
    {
        var buffer = new byte[count];
        await stream.ReadExactlyAsync(buffer).AsTask().WaitAsync(TimeSpan.FromSeconds(10));
        return buffer;
    }
}

public class RecordingReporter : IConnectionReporter
{
    public ConcurrentQueue<ClientAcceptedArgs> AcceptedArgs { get; } = new();
    public ConcurrentQueue<ClientReportArgs> Reports { get; } = new();
    public ConcurrentQueue<ClientEndedArgs> EndedArgs { get; } = new();
    public TaskCompletionSource EndedOnce { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public void Accepted(ClientAcceptedArgs args) => AcceptedArgs.Enqueue(args);

    public void Report(ClientReportArgs args) => Reports.Enqueue(args);

    public void Ended(ClientEndedArgs args)
    {
        EndedArgs.Enqueue(args);
        EndedOnce.TrySetResult();
    }
}
