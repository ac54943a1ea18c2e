/*
 * Serves SOCKS5 and HTTP on one local port and carries every client through an HTTP tunnel. A
 * client whose first byte is 5 speaks SOCKS5, any other speaks HTTP. For each client it opens a
 * TCP connection to the tunnel, asks it to CONNECT to the target with the bearer token, and once
 * the tunnel answers 200 relays bytes both ways, telling the reporter what passes.
 */
using Lantatro.NetProxy.Configurations;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Lantatro.NetProxy.Listeners
{
    public class ProxyListener : IDisposable
    {
        private const byte SOCKS_VERSION = 5;
        private const int MAX_HEADER_LENGTH = 65536;

        private readonly Configuration _configuration;
        private readonly IConnectionReporter _reporter;
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();
        private TcpListener _listener;

        public bool IsRunning { get; private set; }

        public ProxyListener(Configuration configuration, IConnectionReporter reporter)
        {
            _configuration = configuration;
            _reporter = reporter;
        }

        /// <summary>
        /// Listens until Dispose. The listener is bound before the first await, so a caller may
        /// connect as soon as this returns its task.
        /// </summary>
        public async Task StartAsync()
        {
            _listener = new TcpListener(_configuration.LocalEndPoint);
            _listener.Start();
            IsRunning = true;
            try
            {
                while (true)
                {
                    var client = await _listener.AcceptTcpClientAsync(_cancellation.Token);
                    _ = HandleClientAsync(client);
                }
            }
            catch (Exception) when (_cancellation.IsCancellationRequested)
            {
            }
            finally
            {
                IsRunning = false;
            }
        }

        public void Dispose()
        {
            IsRunning = false;
            _cancellation.Cancel();
            _listener?.Stop();
        }

        private async Task HandleClientAsync(TcpClient client)
        {
            var remoteEndPoint = client.Client.RemoteEndPoint;
            TcpClient tunnel = null;
            var accepted = false;
            var forwarded = 0;
            using var registration = _cancellation.Token.Register(() => { client.Close(); tunnel?.Close(); });
            try
            {
                var stream = client.GetStream();
                var first = new byte[1];
                if (await stream.ReadAsync(first) == 0)
                {
                    return;
                }

                if (first[0] == SOCKS_VERSION)
                {
                    var target = await Socks5HandshakeAsync(stream);
                    if (target is null)
                    {
                        return;
                    }
                    Accept(remoteEndPoint, target.Value.Host, target.Value.Port, ProxyType.Socks5);
                    accepted = true;
                    tunnel = await OpenTunnelAsync(target.Value.Host, target.Value.Port);
                    await SocksReplyAsync(stream, (byte)(tunnel is null ? 1 : 0));
                }
                else
                {
                    var header = await ReadHeaderAsync(stream, Encoding.ASCII.GetString(first));
                    var request = header is null ? null : HttpRequest.Parse(header);
                    if (request is null)
                    {
                        await WriteStatusAsync(stream, "400 Bad Request");
                        return;
                    }
                    if (!IsAuthorized(request.ProxyAuthorization))
                    {
                        await WriteStatusAsync(stream, "407 Proxy Authentication Required", "Proxy-Authenticate: Basic realm=\"proxy\"\r\n");
                        return;
                    }
                    Accept(remoteEndPoint, request.Host, request.Port, ProxyType.Http);
                    accepted = true;
                    tunnel = await OpenTunnelAsync(request.Host, request.Port);
                    if (tunnel is null)
                    {
                        await WriteStatusAsync(stream, "502 Bad Gateway");
                    }
                    else if (request.IsConnect)
                    {
                        await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection Established\r\n\r\n"));
                    }
                    else
                    {
                        var bytes = Encoding.ASCII.GetBytes(request.Forwarded);
                        await tunnel.GetStream().WriteAsync(bytes);
                        forwarded = bytes.Length;
                        Report(remoteEndPoint, ThroughputType.Sent, forwarded);
                    }
                }

                if (tunnel is not null)
                {
                    await RelayAsync(stream, tunnel.GetStream(), remoteEndPoint, forwarded);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                tunnel?.Dispose();
                client.Dispose();
                if (accepted)
                {
                    _reporter?.Ended(new ClientEndedArgs { RemoteEndPoint = remoteEndPoint });
                }
            }
        }

        private void Accept(EndPoint remoteEndPoint, string host, int port, ProxyType proxyType)
        {
            _reporter?.Accepted(new ClientAcceptedArgs
            {
                RemoteEndPoint = remoteEndPoint,
                TargetHost = host,
                TargetPort = port,
                ProxyType = proxyType
            });
        }

        /// <summary>
        /// Compares given credentials; only asked while authentication is on.
        /// </summary>
        private bool IsAuthorized(string username, string password)
        {
            return username == _configuration.Authentication.Username && password == _configuration.Authentication.Password;
        }

        /// <summary>
        /// Checks a Basic Proxy-Authorization value.
        /// </summary>
        private bool IsAuthorized(string proxyAuthorization)
        {
            if (_configuration.Authentication?.Enabled != true)
            {
                return true;
            }
            var parts = proxyAuthorization?.Split(' ', 2);
            if (parts?.Length != 2 || !parts[0].Equals("Basic", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            try
            {
                var credentials = Encoding.UTF8.GetString(Convert.FromBase64String(parts[1].Trim())).Split(':', 2);
                return credentials.Length == 2 && IsAuthorized(credentials[0], credentials[1]);
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// Runs the method choice, the user/password check when authentication is on, and reads
        /// the CONNECT request. Returns null once the client has been refused.
        /// </summary>
        private async Task<(string Host, int Port)?> Socks5HandshakeAsync(NetworkStream stream)
        {
            var methods = await ReadBytesAsync(stream, (await ReadBytesAsync(stream, 1))[0]);
            byte method = (byte)(_configuration.Authentication?.Enabled == true ? 2 : 0);
            if (!methods.Contains(method))
            {
                await stream.WriteAsync(new byte[] { SOCKS_VERSION, 0xFF });
                return null;
            }
            await stream.WriteAsync(new byte[] { SOCKS_VERSION, method });

            if (method == 2)
            {
                await ReadBytesAsync(stream, 1);
                var username = Encoding.UTF8.GetString(await ReadBytesAsync(stream, (await ReadBytesAsync(stream, 1))[0]));
                var password = Encoding.UTF8.GetString(await ReadBytesAsync(stream, (await ReadBytesAsync(stream, 1))[0]));
                var authorized = IsAuthorized(username, password);
                await stream.WriteAsync(new byte[] { 1, (byte)(authorized ? 0 : 1) });
                if (!authorized)
                {
                    return null;
                }
            }

            // Request: version, command, reserved, address type.
            var head = await ReadBytesAsync(stream, 4);
            string host = head[3] switch
            {
                1 => new IPAddress(await ReadBytesAsync(stream, 4)).ToString(),
                3 => Encoding.ASCII.GetString(await ReadBytesAsync(stream, (await ReadBytesAsync(stream, 1))[0])),
                4 => new IPAddress(await ReadBytesAsync(stream, 16)).ToString(),
                _ => null
            };
            var port = await ReadBytesAsync(stream, 2);
            if (head[1] != 1 || host is null)
            {
                // Only CONNECT is served: command or address type not supported.
                await SocksReplyAsync(stream, (byte)(host is null ? 8 : 7));
                return null;
            }
            return (host, port[0] << 8 | port[1]);
        }

        /// <summary>
        /// Connects to the tunnel and asks it for the target. Returns null unless it answers 200.
        /// </summary>
        private async Task<TcpClient> OpenTunnelAsync(string host, int port)
        {
            var config = _configuration.HttpTunnelConfig;
            var tunnel = new TcpClient();
            try
            {
                await tunnel.ConnectAsync(config.Host, config.Port, _cancellation.Token);
                var stream = tunnel.GetStream();
                var target = host.Contains(':') ? $"[{host}]:{port}" : $"{host}:{port}";
                var request = $"CONNECT {target} HTTP/1.1\r\nHost: {target}\r\nProxy-Authorization: Bearer {config.Token}\r\n\r\n";
                await stream.WriteAsync(Encoding.ASCII.GetBytes(request), _cancellation.Token);
                var response = await ReadHeaderAsync(stream, string.Empty);
                if (response?.Split(' ').ElementAtOrDefault(1) == "200")
                {
                    return tunnel;
                }
            }
            catch (Exception) when (!_cancellation.IsCancellationRequested)
            {
            }
            tunnel.Dispose();
            return null;
        }

        /// <summary>
        /// Sent counts on from the bytes of a request already sent on.
        /// </summary>
        private async Task RelayAsync(Stream client, Stream tunnel, EndPoint remoteEndPoint, int sentBytes)
        {
            var sent = PumpAsync(client, tunnel, remoteEndPoint, ThroughputType.Sent, sentBytes);
            var received = PumpAsync(tunnel, client, remoteEndPoint, ThroughputType.Received, 0);
            await Task.WhenAny(sent, received);
        }

        private async Task PumpAsync(Stream source, Stream destination, EndPoint remoteEndPoint, ThroughputType throughputType, int total)
        {
            var buffer = new byte[81920];
            int read;
            try
            {
                while ((read = await source.ReadAsync(buffer, _cancellation.Token)) > 0)
                {
                    await destination.WriteAsync(buffer.AsMemory(0, read), _cancellation.Token);
                    total += read;
                    Report(remoteEndPoint, throughputType, total);
                }
            }
            catch (Exception)
            {
            }
        }

        private void Report(EndPoint remoteEndPoint, ThroughputType throughputType, int total)
        {
            _reporter?.Report(new ClientReportArgs
            {
                RemoteEndPoint = remoteEndPoint,
                ThroughputType = throughputType,
                TotalBytes = total
            });
        }

        /// <summary>
        /// Reply: version, status, reserved, then a zero IPv4 bound address and port.
        /// </summary>
        private static async Task SocksReplyAsync(Stream stream, byte status)
        {
            await stream.WriteAsync(new byte[] { SOCKS_VERSION, status, 0, 1, 0, 0, 0, 0, 0, 0 });
        }

        private static async Task WriteStatusAsync(Stream stream, string status, string headers = "")
        {
            var response = $"HTTP/1.1 {status}\r\n{headers}Content-Length: 0\r\nConnection: close\r\n\r\n";
            await stream.WriteAsync(Encoding.ASCII.GetBytes(response));
        }

        private static async Task<byte[]> ReadBytesAsync(Stream stream, int count)
        {
            var buffer = new byte[count];
            await stream.ReadExactlyAsync(buffer);
            return buffer;
        }

        /// <summary>
        /// Reads one byte at a time up to the blank line, so nothing past the header is taken.
        /// Returns null when the stream ends first or the header grows too long.
        /// </summary>
        private static async Task<string> ReadHeaderAsync(Stream stream, string start)
        {
            var header = new StringBuilder(start);
            var one = new byte[1];
            while (header.Length < MAX_HEADER_LENGTH)
            {
                if (await stream.ReadAsync(one) == 0)
                {
                    return null;
                }
                header.Append((char)one[0]);
                if (header.Length >= 4 && header[^1] == '\n' && header.ToString(header.Length - 4, 4) == "\r\n\r\n")
                {
                    return header.ToString();
                }
            }
            return null;
        }

        /// <summary>
        /// A proxy request: CONNECT host:port, or a plain request with an absolute URI that is
        /// sent on in origin form without its Proxy- headers.
        /// </summary>
        private class HttpRequest
        {
            public bool IsConnect { get; private set; }
            public string Host { get; private set; }
            public int Port { get; private set; }
            public string ProxyAuthorization { get; private set; }
            public string Forwarded { get; private set; }

            public static HttpRequest Parse(string header)
            {
                var lines = header.Split("\r\n");
                var parts = lines[0].Split(' ');
                if (parts.Length != 3)
                {
                    return null;
                }

                var request = new HttpRequest { IsConnect = parts[0].Equals("CONNECT", StringComparison.OrdinalIgnoreCase) };
                var forwarded = new StringBuilder();
                if (request.IsConnect)
                {
                    if (!Uri.TryCreate($"tcp://{parts[1]}", UriKind.Absolute, out var authority) || authority.Port < 0)
                    {
                        return null;
                    }
                    request.Host = authority.IdnHost;
                    request.Port = authority.Port;
                }
                else
                {
                    if (!Uri.TryCreate(parts[1], UriKind.Absolute, out var uri) || uri.Scheme != Uri.UriSchemeHttp)
                    {
                        return null;
                    }
                    request.Host = uri.IdnHost;
                    request.Port = uri.Port;
                    forwarded.Append($"{parts[0]} {uri.PathAndQuery} {parts[2]}\r\n");
                }

                foreach (var line in lines.Skip(1).Where(x => x.Length > 0))
                {
                    if (line.StartsWith("Proxy-Authorization:", StringComparison.OrdinalIgnoreCase))
                    {
                        request.ProxyAuthorization = line.Substring(line.IndexOf(':') + 1).Trim();
                    }
                    else if (!line.StartsWith("Proxy-", StringComparison.OrdinalIgnoreCase))
                    {
                        forwarded.Append(line).Append("\r\n");
                    }
                }
                request.Forwarded = forwarded.Append("\r\n").ToString();
                return request;
            }
        }
    }
}
