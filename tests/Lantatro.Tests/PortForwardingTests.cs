using Lantatro.App.Models;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace Lantatro.Tests;

public class PortForwardingTests
{
    [Fact]
    public async Task ForwardCarriesAClientThroughTheTunnelAndFreeClosesThePort()
    {
        var echo = Peers.Echo();
        var reporter = new RecordingReporter();
        var setting = AppSetting.Default;
        setting.AuthType = AuthType.Password;
        var forwarding = new PortForwarding { Address = IPAddress.Loopback, Port = Peers.FreePort(), Setting = setting };
        var proxy = new Proxy { RealAddress = "203.0.113.7" };

        forwarding.Forward("token-2", proxy, Peers.Tunnel("token-2"), reporter);
        Assert.True(forwarding.Using);

        using var client = new TcpClient(AddressFamily.InterNetwork);
        await client.ConnectAsync(IPAddress.Loopback, forwarding.Port);
        var stream = client.GetStream();
        var basic = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{setting.Username}:{setting.Password}"));
        await stream.WriteAsync(Encoding.ASCII.GetBytes($"CONNECT {echo} HTTP/1.1\r\nProxy-Authorization: Basic {basic}\r\n\r\n"));
        Assert.StartsWith("HTTP/1.1 200", await Peers.ReadHeaderAsync(stream));
        await stream.WriteAsync(Encoding.ASCII.GetBytes("forward"));
        Assert.Equal("forward", Encoding.ASCII.GetString(await Peers.ReadAsync(stream, 7)));

        forwarding.Free();
        Assert.False(forwarding.Using);
        await reporter.EndedOnce.Task.WaitAsync(TimeSpan.FromSeconds(10));
        await Assert.ThrowsAnyAsync<SocketException>(() => new TcpClient(AddressFamily.InterNetwork).ConnectAsync(IPAddress.Loopback, forwarding.Port));
    }
}
