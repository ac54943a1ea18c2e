using Lantatro.App.Models;
using Lantatro.App.Proxies;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Lantatro.Tests;

public class RuleTests
{
    private static UserCreate Valid() => new() { UserName = "alice_1", Password = "Abc123", Email = "alice@example.org", IsAgree = true };

    [Fact]
    public void UserCreateNeedsEveryRule()
    {
        Assert.True(Valid().IsValid());

        var user = Valid();
        user.UserName = "al";
        Assert.False(user.IsValidUserName());
        user.UserName = "alice-1";
        Assert.False(user.IsValidUserName());

        user = Valid();
        user.Password = "abcdef";
        Assert.False(user.IsValidPassword());
        user.Password = "Ab1";
        Assert.False(user.IsValidPassword());

        user = Valid();
        user.Email = "alice@example";
        Assert.False(user.IsValidEmail());

        user = Valid();
        user.IsAgree = false;
        Assert.False(user.IsValid());

        user.Reset();
        Assert.Equal((string.Empty, string.Empty, string.Empty, false), (user.UserName, user.Password, user.Email, user.IsAgree));
    }

    [Fact]
    public void GetAvailablePortSkipsAPortInUse()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var used = ((IPEndPoint)listener.LocalEndpoint).Port;
        try
        {
            var port = TcpHelper.GetAvailablePort(used, used + 50);
            Assert.NotEqual(used, port);
            Assert.InRange(port, used + 1, used + 49);
        }
        finally
        {
            listener.Stop();
        }
    }

    [Fact]
    public void HttpSystemProxyValueNamesTheSchemeAndRefusesOtherTypes()
    {
        Assert.Equal("http=127.0.0.1:1880", new HttpSystemProxyValue("127.0.0.1", 1880, ProxyProtocolType.Http).ToString());
        Assert.Throws<Exception>(() => new HttpSystemProxyValue("127.0.0.1", 1880, ProxyProtocolType.AllHttp).ToString());
    }
}
