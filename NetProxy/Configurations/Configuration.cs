/*
 * Settings of one ProxyListener: the local end point it listens on, the credentials its clients
 * must give, and the HTTP tunnel every client is carried through.
 */
using System.Net;

namespace Lantatro.NetProxy.Configurations
{
    public class Configuration
    {
        public IPEndPoint LocalEndPoint { get; set; }

        public Authentication Authentication { get; set; } = new Authentication();

        public HttpTunnelConfig HttpTunnelConfig { get; set; }
    }

    public class Authentication
    {
        public bool Enabled { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }
    }

    public class HttpTunnelConfig
    {
        public string Host { get; set; }

        public int Port { get; set; }

        public string Token { get; set; }
    }
}
