/*
 * One extra local port a proxy can be forwarded to. Forward starts a ProxyListener on Address:Port
 * with the setting's authentication, carried through the given tunnel with the token; Free stops
 * it.
 */
using Lantatro.NetProxy.Configurations;
using Lantatro.NetProxy.Listeners;
using Prism.Mvvm;
using System.Net;
using System.Threading.Tasks;

// ReSharper disable once CheckNamespace
namespace Lantatro.App.Models
{
    public class PortForwarding : BindableBase
    {
        public bool Using
        {
            get => @using;
            set
            {
                if (@using == value) return;
                @using = value;
                OnPropertyChanged(nameof(Using));
            }
        }

        public IPAddress Address
        {
            get => address;
            set
            {
                if (Equals(address, value)) return;
                address = value;
                OnPropertyChanged(nameof(Address));
            }
        }

        public int Port
        {
            get => port;
            set
            {
                if (port == value) return;
                port = value;
                OnPropertyChanged(nameof(Port));
            }
        }

        /// <summary>
        /// The proxy forwarded here while Using.
        /// </summary>
        public Proxy Proxy
        {
            get => proxy;
            set
            {
                if (Equals(proxy, value)) return;
                proxy = value;
                OnPropertyChanged(nameof(Proxy));
            }
        }

        public AppSetting Setting { get; set; }

        public void Forward(string token, Proxy proxy, IPEndPoint tunnel, IConnectionReporter reporter)
        {
            listener?.Dispose();
            listener = new ProxyListener(new Configuration
            {
                LocalEndPoint = new IPEndPoint(Address, Port),
                Authentication = new Authentication
                {
                    Enabled = Setting.AuthType == AuthType.Password,
                    Username = Setting.Username,
                    Password = Setting.Password
                },
                HttpTunnelConfig = new HttpTunnelConfig
                {
                    Host = tunnel.Address.ToString(),
                    Port = tunnel.Port,
                    Token = token
                }
            }, reporter);
            // The port is bound before StartAsync first awaits; a port that can't be bound is freed.
            _ = listener.StartAsync();
            if (!listener.IsRunning)
            {
                Free();
                return;
            }
            Proxy = proxy;
            Using = true;
        }

        public void Free()
        {
            listener?.Dispose();
            listener = null;
            Proxy = null;
            Using = false;
        }

        private bool @using;
        private IPAddress address;
        private int port;
        private Proxy proxy;
        private ProxyListener listener;
    }
}
