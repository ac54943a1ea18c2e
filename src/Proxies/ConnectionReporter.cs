/*
 * Relays accepted, report and ended notifications from the proxy listener to whoever subscribed to
 * the matching event. With no subscriber, each call does nothing.
 */
using Lantatro.NetProxy.Listeners;

namespace Lantatro.App.Proxies
{
    public class ConnectionReporter : IConnectionReporter
    {
        public event AcceptedHandler AcceptedEvent;
        public event ReportHandler ReportEvent;
        public event EndedHandler EndedEvent;

        public void Accepted(ClientAcceptedArgs args)
        {
            AcceptedEvent?.Invoke(args);
        }

        public void Report(ClientReportArgs args)
        {
            ReportEvent?.Invoke(args);
        }

        public void Ended(ClientEndedArgs args)
        {
            EndedEvent?.Invoke(args);
        }
    }
}
