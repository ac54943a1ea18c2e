using Lantatro.NetProxy.Configurations;
using Lantatro.NetProxy.Listeners;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace Lantatro.Tests;

public class ProxyListenerTests : IDisposable
{
    private const string TOKEN = "token-1";
    private readonly IPEndPoint _echo = Peers.Echo();
    private readonly RecordingReporter _reporter = new();
    private ProxyListener _listener;

    public void Dispose() => _listener?.Dispose();

    /// <summary>Starts a listener as MainViewModel.ConnectHttpTunnelAsync configures it.</summary>
    private IPEndPoint Start(string tunnelToken = TOKEN, bool auth = false)
    {
        var tunnel = Peers.Tunnel(tunnelToken);
        var local = new IPEndPoint(IPAddress.Loopback, Peers.FreePort());
        _listener = new ProxyListener(new Configuration
        {
            LocalEndPoint = local,
            Authentication = new Authentication { Enabled = auth, Username = "admin", Password = "Abc123" },
            HttpTunnelConfig = new HttpTunnelConfig { Host = tunnel.Address.ToString(), Port = tunnel.Port, Token = TOKEN }
        }, _reporter);
        _ = Task.Run(_listener.StartAsync);
        SpinWait.SpinUntil(() => _listener.IsRunning, 5000);
        return local;
    }

    private static async Task<NetworkStream> ConnectAsync(IPEndPoint local)
    {
        var client = new TcpClient(AddressFamily.InterNetwork);
        await client.ConnectAsync(local);
        return client.GetStream();
    }

    private static byte[] SocksConnect(IPEndPoint target) =>
        new byte[] { 5, 1, 0, 1 }.Concat(target.Address.GetAddressBytes()).Concat(new[] { (byte)(target.Port >> 8), (byte)target.Port }).ToArray();

    [Fact]
    public async Task Socks5ClientReachesTargetAndIsReported()
    {
        var local = Start();
        var client = await ConnectAsync(local);
        await client.WriteAsync(new byte[] { 5, 1, 0 });
        Assert.Equal(new byte[] { 5, 0 }, await Peers.ReadAsync(client, 2));
        await client.WriteAsync(SocksConnect(_echo));
        Assert.Equal(new byte[] { 5, 0 }, (await Peers.ReadAsync(client, 10))[..2]);

        await client.WriteAsync(Encoding.ASCII.GetBytes("hello"));
        Assert.Equal("hello", Encoding.ASCII.GetString(await Peers.ReadAsync(client, 5)));
        var clientEndPoint = client.Socket.LocalEndPoint;
        client.Socket.Close();
        await _reporter.EndedOnce.Task.WaitAsync(TimeSpan.FromSeconds(10));

        var accepted = Assert.Single(_reporter.AcceptedArgs);
        Assert.Equal((_echo.Address.ToString(), _echo.Port, ProxyType.Socks5), (accepted.TargetHost, accepted.TargetPort.Value, accepted.ProxyType));
        Assert.Equal(clientEndPoint, accepted.RemoteEndPoint);
        Assert.Contains(_reporter.Reports, x => x.ThroughputType == ThroughputType.Sent && x.TotalBytes == 5);
        Assert.Contains(_reporter.Reports, x => x.ThroughputType == ThroughputType.Received && x.TotalBytes == 5);
        Assert.Equal(clientEndPoint, Assert.Single(_reporter.EndedArgs).RemoteEndPoint);
    }

    [Fact]
    public async Task HttpConnectClientReachesTarget()
    {
        var client = await ConnectAsync(Start());
        await client.WriteAsync(Encoding.ASCII.GetBytes($"CONNECT {_echo} HTTP/1.1\r\nHost: {_echo}\r\n\r\n"));
        Assert.StartsWith("HTTP/1.1 200", await Peers.ReadHeaderAsync(client));
        await client.WriteAsync(Encoding.ASCII.GetBytes("ping"));
        Assert.Equal("ping", Encoding.ASCII.GetString(await Peers.ReadAsync(client, 4)));
        Assert.Equal(ProxyType.Http, Assert.Single(_reporter.AcceptedArgs).ProxyType);
    }

    [Fact]
    public async Task PlainHttpRequestIsSentOnInOriginFormWithoutProxyHeaders()
    {
        var client = await ConnectAsync(Start(auth: true));
        var basic = Convert.ToBase64String(Encoding.UTF8.GetBytes("admin:Abc123"));
        await client.WriteAsync(Encoding.ASCII.GetBytes(
            $"GET http://{_echo}/path?q=1 HTTP/1.1\r\nHost: {_echo}\r\nProxy-Authorization: Basic {basic}\r\n\r\n"));
        // The echo server sends the forwarded request back.
        var forwarded = $"GET /path?q=1 HTTP/1.1\r\nHost: {_echo}\r\n\r\n";
        Assert.Equal(forwarded, await Peers.ReadHeaderAsync(client));
        Assert.Equal(_echo.Port, Assert.Single(_reporter.AcceptedArgs).TargetPort);
        Assert.Equal(forwarded.Length, Assert.Single(_reporter.Reports, x => x.ThroughputType == ThroughputType.Sent).TotalBytes);
    }

    [Fact]
    public async Task WrongCredentialsAreRefusedAndRightOnesPass()
    {
        var local = Start(auth: true);
        var socks = await ConnectAsync(local);
        await socks.WriteAsync(new byte[] { 5, 1, 0 });
        Assert.Equal(new byte[] { 5, 0xFF }, await Peers.ReadAsync(socks, 2));

        socks = await ConnectAsync(local);
        await socks.WriteAsync(new byte[] { 5, 1, 2, 1, 5 }.Concat(Encoding.ASCII.GetBytes("admin")).Concat(new byte[] { 5 }).Concat(Encoding.ASCII.GetBytes("wrong")).ToArray());
        Assert.Equal(new byte[] { 5, 2, 1, 1 }, await Peers.ReadAsync(socks, 4));

        socks = await ConnectAsync(local);
        await socks.WriteAsync(new byte[] { 5, 1, 2, 1, 5 }.Concat(Encoding.ASCII.GetBytes("admin")).Concat(new byte[] { 6 }).Concat(Encoding.ASCII.GetBytes("Abc123")).ToArray());
        Assert.Equal(new byte[] { 5, 2, 1, 0 }, await Peers.ReadAsync(socks, 4));
        await socks.WriteAsync(SocksConnect(_echo));
        Assert.Equal(new byte[] { 5, 0 }, (await Peers.ReadAsync(socks, 10))[..2]);

        var http = await ConnectAsync(local);
        var basic = Convert.ToBase64String(Encoding.UTF8.GetBytes("admin:wrong"));
        await http.WriteAsync(Encoding.ASCII.GetBytes($"CONNECT {_echo} HTTP/1.1\r\nProxy-Authorization: Basic {basic}\r\n\r\n"));
        Assert.StartsWith("HTTP/1.1 407", await Peers.ReadHeaderAsync(http));
        Assert.Single(_reporter.AcceptedArgs);
    }

    [Fact]
    public async Task RefusedTunnelTokenGivesClientsAFailure()
    {
        var local = Start(tunnelToken: "another");
        var socks = await ConnectAsync(local);
        await socks.WriteAsync(new byte[] { 5, 1, 0 });
        await Peers.ReadAsync(socks, 2);
        await socks.WriteAsync(SocksConnect(_echo));
        Assert.Equal(new byte[] { 5, 1 }, (await Peers.ReadAsync(socks, 10))[..2]);

        var http = await ConnectAsync(local);
        await http.WriteAsync(Encoding.ASCII.GetBytes($"CONNECT {_echo} HTTP/1.1\r\n\r\n"));
        Assert.StartsWith("HTTP/1.1 502", await Peers.ReadHeaderAsync(http));
    }

    [Fact]
    public async Task DisposeStopsListening()
    {
        var local = Start();
        _listener.Dispose();
        SpinWait.SpinUntil(() => !_listener.IsRunning, 5000);
        Assert.False(_listener.IsRunning);
        await Assert.ThrowsAnyAsync<SocketException>(() => new TcpClient().ConnectAsync(local));
    }
}
