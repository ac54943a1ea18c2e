/*
 * Connection is a bindable row of display text for one proxied connection: each setter does
 * nothing when the value is unchanged, and otherwise stores it and raises a change notification
 * through BindableBase. ConnectionDetail holds the raw values for a connection: endpoints, proxy
 * type, byte counts and accept time. ConnectionCollection is a thread-safe dictionary of those
 * details keyed by an int. Duration, Sent and Received are strings, so any formatting into text
 * happens before they are assigned.
 */
using Prism.Mvvm;
using System.Collections.Concurrent;
using System.Net;
using Lantatro.NetProxy.Listeners;

// ReSharper disable once CheckNamespace
namespace Lantatro.App.Models
{
    public class Connection : BindableBase
    {
        /// <summary>
        /// Integer key shown alongside the text columns; it notifies only on a real change, like
        /// the string properties below.
        /// </summary>
        public int HashCode
        {
            get => hashCode;
            set
            {
                if (hashCode == value) return;
                hashCode = value;
                OnPropertyChanged(nameof(HashCode));
            }
        }

        public string Application
        {
            get => application;
            set
            {
                // Ordinal comparison means a value differing only in case still counts as a change
                // and raises a notification.
                if (string.Equals(application, value, System.StringComparison.Ordinal)) return;
                application = value;
                OnPropertyChanged(nameof(Application));
            }
        }

        public string Destination
        {
            get => destination;
            set
            {
                if (string.Equals(destination, value, System.StringComparison.Ordinal)) return;
                destination = value;
                OnPropertyChanged(nameof(Destination));
            }
        }

        public string Duration
        {
            get => duration;
            set
            {
                if (string.Equals(duration, value, System.StringComparison.Ordinal)) return;
                duration = value;
                OnPropertyChanged(nameof(Duration));
            }
        }

        public string Sent
        {
            get => sent;
            set
            {
                if (string.Equals(sent, value, System.StringComparison.Ordinal)) return;
                sent = value;
                OnPropertyChanged(nameof(Sent));
            }
        }

        public string Received
        {
            get => received;
            set
            {
                if (string.Equals(received, value, System.StringComparison.Ordinal)) return;
                received = value;
                OnPropertyChanged(nameof(Received));
            }
        }

        public string Proxy
        {
            get => proxy;
            set
            {
                if (string.Equals(proxy, value, System.StringComparison.Ordinal)) return;
                proxy = value;
                OnPropertyChanged(nameof(Proxy));
            }
        }

        private int hashCode;
        private string application;
        private string destination;
        private string duration;
        private string sent;
        private string received;
        private string proxy;
    }

    /// <summary>
    /// Inherits every concurrent operation of ConcurrentDictionary and adds nothing, so callers on
    /// different threads can add, update and remove details without their own locking.
    /// </summary>
    public class ConnectionCollection : ConcurrentDictionary<int, ConnectionDetail>
    {
    }

    public class ConnectionDetail
    {
        public int HashCode { get; set; }

        public EndPoint RemoteEndPoint { get; set; }

        public string TargetHost { get; set; }

        /// <summary>
        /// Nullable, so a detail can exist before a port is known.
        /// </summary>
        public int? TargetPort { get; set; }

        public ProxyType ProxyType { get; set; }

        /// <summary>
        /// Counters are plain settable ints with no synchronization of their own.
        /// </summary>
        public int SentBytes { get; set; }

        public int ReceivedBytes { get; set; }

        public System.DateTime AcceptedTime { get; set; }

        public override string ToString()
        {
            return string.Format("{0} -> {1}:{2}: S:{3}, R:{4}", RemoteEndPoint, TargetHost, TargetPort,
                SentBytes, ReceivedBytes);
        }
    }
}
