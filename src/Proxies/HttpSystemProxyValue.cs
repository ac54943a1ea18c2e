using System;

namespace Lantatro.App.Proxies
{
    public class HttpSystemProxyValue
    {
        public string HostName { get; }
        public int Port { get; }
        public ProxyProtocolType ProtocolType { get; }

        public HttpSystemProxyValue(string hostName, int port, ProxyProtocolType protocolType)
        {
            HostName = hostName;
            Port = port;
            ProtocolType = protocolType;
        }
        
        public override string ToString()
        {
            // Only Http and Https map to a scheme; any other protocol type makes ToString throw.
            string protocol = ProtocolType switch
            {
                ProxyProtocolType.Http => Uri.UriSchemeHttp,
                ProxyProtocolType.Https => Uri.UriSchemeHttps,
                _ => throw new Exception("Unsupported protocol type")
            };
            return $"{protocol}={HostName}:{Port}";
        }
    }
}
