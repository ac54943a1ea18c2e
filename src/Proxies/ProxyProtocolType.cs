namespace Lantatro.App.Proxies
{
    /// <summary>
    /// Which traffic the system proxy takes; AllHttp is both HTTP and HTTPS.
    /// </summary>
    public enum ProxyProtocolType
    {
        Http,
        Https,
        AllHttp
    }
}
