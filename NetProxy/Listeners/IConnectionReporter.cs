/*
 * What a ProxyListener tells about its clients: accepted once the target is known, a report each
 * time bytes pass, and ended once when either side closes.
 */
using System.Net;

namespace Lantatro.NetProxy.Listeners
{
    public interface IConnectionReporter
    {
        void Accepted(ClientAcceptedArgs args);

        void Report(ClientReportArgs args);

        void Ended(ClientEndedArgs args);
    }

    public delegate void AcceptedHandler(ClientAcceptedArgs args);

    public delegate void ReportHandler(ClientReportArgs args);

    public delegate void EndedHandler(ClientEndedArgs args);

    /// <summary>
    /// The protocol the client speaks to the listener.
    /// </summary>
    public enum ProxyType
    {
        Http,
        Socks5
    }

    /// <summary>
    /// Sent is from the client to the target, Received from the target to the client.
    /// </summary>
    public enum ThroughputType
    {
        Sent,
        Received
    }

    public class ClientAcceptedArgs
    {
        public EndPoint RemoteEndPoint { get; set; }

        public string TargetHost { get; set; }

        public int? TargetPort { get; set; }

        public ProxyType ProxyType { get; set; }
    }

    public class ClientReportArgs
    {
        public EndPoint RemoteEndPoint { get; set; }

        public ThroughputType ThroughputType { get; set; }

        /// <summary>
        /// Bytes so far in this direction.
        /// </summary>
        public int TotalBytes { get; set; }
    }

    public class ClientEndedArgs
    {
        public EndPoint RemoteEndPoint { get; set; }
    }
}
