using Lantatro.App.Managers;
using Lantatro.App.Models;
using Lantatro.StandInServer;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace Lantatro.Tests;

/// <summary>The stand-in server on free ports, with a paid user that only this data gives.</summary>
public sealed class ServiceFixture : IAsyncLifetime
{
    public Uri Address { get; } = new($"http://127.0.0.1:{Peers.FreePort()}/");
    public IPEndPoint Echo { get; } = Peers.Echo();
    public Guid TokyoId { get; } = Guid.NewGuid();
    private WebApplication _server;

    public async Task InitializeAsync()
    {
        var tunnelPort = Peers.FreePort();
        object Proxy(Guid id, string country) => new { Id = id, ProxyType = "HttpTunnel", HostAddress = "127.0.0.1", Port = tunnelPort, RealAddress = $"198.51.100.{country.Length}", Country = country, ProxyStatus = 1 };
        var data = new
        {
            Users = new[] { new { UserName = "paid", Password = "Paid123", Email = "paid@example.org", Role = "Admin", Balance = 5, TodayUsedProxy = 4, LastUsedTime = DateTime.Now.AddDays(-1) } },
            Proxies = new[] { Proxy(TokyoId, "Japan"), Proxy(Guid.NewGuid(), "Germany"), Proxy(Guid.NewGuid(), "United States") },
            Announcements = Enumerable.Range(1, 3).Select(i => new { Id = Guid.NewGuid(), Title = $"Notice {i}", ReleaseTime = new DateTime(2026, 12, i) })
        };
        var file = Path.GetTempFileName();
        await File.WriteAllTextAsync(file, JsonConvert.SerializeObject(data));
        _server = Program.Build(Address.Port, file);
        await _server.StartAsync();
    }

    public async Task DisposeAsync() => await _server.DisposeAsync();

    /// <summary>Signs in and hands the token on as InitializeJwtTokenAsync does.</summary>
    public async Task<HttpApiManager> SignInAsync(string username, string password)
    {
        var api = new HttpApiManager(Address);
        api.SetJwtToken(await new IdentityManager(api).AuthorizeAsync(username, password));
        return api;
    }
}

public class ServiceTests : IClassFixture<ServiceFixture>
{
    private readonly ServiceFixture _service;
    private readonly IdentityManager _identity;

    public ServiceTests(ServiceFixture service)
    {
        _service = service;
        _identity = new IdentityManager(new HttpApiManager(service.Address));
    }

    [Fact]
    public async Task RegisteredUserSignsInWithItsRoleAndAWrongPasswordIsRefused()
    {
        var user = new UserCreate { UserName = "newcomer", Password = "Abc123", Email = "new@example.org", IsAgree = true };
        Assert.True(await _identity.UserCreateAsync(user));
        Assert.False(await _identity.UserCreateAsync(user));
        Assert.False(await _identity.UserCreateAsync(new UserCreate { UserName = "other", Password = "1", Email = "x" }));

        var token = await _identity.AuthorizeAsync("newcomer", "Abc123");
        Assert.Equal("Customer", token.Role);
        Assert.False(token.IsExpired);
        Assert.Null(await _identity.AuthorizeAsync("newcomer", "Wrong123"));

        var api = await _service.SignInAsync("newcomer", "Abc123");
        Assert.Equal("new@example.org", (await api.GetUserProfileAsync()).Email);
        // Balance 0: no tunnel token.
        Assert.Null(await api.GetHttpTunnelTokenAsync(_service.TokyoId));
        Assert.Equal(0, (await api.GetMeAsync()).Balance);
    }

    [Fact]
    public async Task WithoutATokenTheServiceAnswersNull()
    {
        var api = new HttpApiManager(_service.Address);
        Assert.Null(await api.GetMeAsync());
        Assert.Null(await api.GetEffectiveProxyListAsync(0, 50, new ProxyListRequest()));
    }

    [Fact]
    public async Task NetworkCheckFollowsTheServer()
    {
        var address = new Uri($"http://127.0.0.1:{Peers.FreePort()}/");
        var file = Path.GetTempFileName();
        await File.WriteAllTextAsync(file, "{\"Proxies\":[],\"Announcements\":[]}");
        var server = Program.Build(address.Port, file);
        await server.StartAsync();
        var identity = new IdentityManager(new HttpApiManager(address));
        Assert.True(await identity.CheckNetworkAsync());
        await server.DisposeAsync();
        Assert.False(await identity.CheckNetworkAsync());
    }

    [Fact]
    public async Task ListsAreFilteredAndPaged()
    {
        var api = await _service.SignInAsync("paid", "Paid123");
        var japan = await api.GetEffectiveProxyListAsync(0, 50, new ProxyListRequest { Country = "japan" });
        Assert.Equal(_service.TokyoId, Assert.Single(japan.Items).Id);
        var second = await api.GetEffectiveProxyListAsync(1, 1, new ProxyListRequest());
        Assert.Equal((3, "Germany"), (second.TotalCount, Assert.Single(second.Items).Country));

        var announcements = await api.GetAnnounceListAsync(0, 2);
        Assert.Equal(3, announcements.TotalCount);
        Assert.Equal(new[] { "Notice 3", "Notice 2" }, announcements.Items.Select(x => x.Title));
    }

    [Fact]
    public async Task PaidUserForwardsThroughTheTunnelAndKeepsAHistory()
    {
        var api = await _service.SignInAsync("paid", "Paid123");
        var customer = await api.GetMeAsync();
        customer.CheckTodayUsed();
        Assert.Equal(0, customer.TodayUsedProxy);

        var proxy = (await api.GetEffectiveProxyListAsync(0, 50, new ProxyListRequest { Country = "Japan" })).Items[0];
        var answer = await api.GetHttpTunnelTokenAsync(proxy.Id);
        Assert.Equal((4L, 1L), (answer.Customer.Balance, answer.Customer.TodayUsedProxy));

        var forwarding = new PortForwarding { Address = IPAddress.Loopback, Port = Peers.FreePort(), Setting = AppSetting.Default };
        forwarding.Forward(answer.Token, proxy, new IPEndPoint(IPAddress.Parse(proxy.HostAddress), proxy.Port.Value), new RecordingReporter());
        try
        {
            using var client = new TcpClient(AddressFamily.InterNetwork);
            await client.ConnectAsync(IPAddress.Loopback, forwarding.Port);
            var stream = client.GetStream();
            await stream.WriteAsync(Encoding.ASCII.GetBytes($"CONNECT {_service.Echo} HTTP/1.1\r\n\r\n"));
            Assert.StartsWith("HTTP/1.1 200", await Peers.ReadHeaderAsync(stream));
            await stream.WriteAsync(Encoding.ASCII.GetBytes("through"));
            Assert.Equal("through", Encoding.ASCII.GetString(await Peers.ReadAsync(stream, 7)));
        }
        finally
        {
            forwarding.Free();
        }

        var history = Assert.Single((await api.GetHistoryProxyListAsync(0, 50, new HistoryListRequest { Country = "Japan" })).Items);
        Assert.Equal(proxy.Id, history.Proxy.Id);
        Assert.Equal("mine", (await api.EditRemarkAsync(history.Id, "mine")).Remark);
        Assert.Equal("mine", (await api.GetHistoryProxyListAsync(0, 50, new HistoryListRequest { Remark = "min" })).Items[0].Remark);
        Assert.Empty((await api.GetHistoryProxyListAsync(0, 50, new HistoryListRequest { Country = "Germany" })).Items);
    }
}
