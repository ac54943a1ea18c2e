/*
 * Wraps a native tunnel between a local and a remote endpoint. StartAsync loads the library
 * through NativeFuncs, starts it with both endpoints as "address:port" text, and waits for the
 * first connection event to decide IsConnected. StopAsync shuts the library down on a worker
 * thread. Any failure leaves IsConnected false.
 */
using System;
using System.Net;
using System.Threading.Tasks;

namespace Lantatro.App.Proxies
{
    public class LocalTunnel
    {
        private NativeFuncs? _funcs;
        public string DllFilePath { get; }
        public IPEndPoint LocalEndPoint { get; }
        public IPEndPoint RemoteEndPoint { get; }
        public string LocalAddress => $"{LocalEndPoint}";
        public string RemoteAddress => $"{RemoteEndPoint}";
        public bool IsConnected { get; private set; }

        public LocalTunnel(string dllFilePath, IPEndPoint localEndPoint, IPEndPoint remoteEndPoint)
        {
            DllFilePath = dllFilePath;
            LocalEndPoint = localEndPoint;
            RemoteEndPoint = remoteEndPoint;
        }

        /// <summary>
        /// If Startup returns false the await is skipped, so IsConnected keeps its earlier value,
        /// which is false on a first start.
        /// </summary>
        public async Task StartAsync()
        {
            try
            {
                _funcs = new NativeFuncs(DllFilePath);
                // Added before Startup, which hands the native side the handlers it holds then.
                _funcs.ConnectionEvent += ConnectionEvent;
                if (_funcs.Startup(LocalAddress, RemoteAddress))
                {
                    // Completes with the first event code the native side reports; later events do
                    // not change this result.
                    EventType @event = await _funcs.Task;
                    IsConnected = @event == EventType.EventConnected;
                }
            }
            catch (Exception)
            {
                IsConnected = false;
            }
        }

        /// <summary>
        /// Treats event code zero as connected and any other code as disconnected.
        /// </summary>
        private void ConnectionEvent(IntPtr arg, int @event)
        {
            IsConnected = @event == 0;
        }

        public async Task StopAsync()
        {
            try
            {
                await Task.Run(() =>
                {
                    _funcs?.Shutdown();
                    _funcs?.Dispose();
                });
            }
            catch (Exception)
            {
            }
            finally
            {
                IsConnected = false;
            }
        }
    }
}
