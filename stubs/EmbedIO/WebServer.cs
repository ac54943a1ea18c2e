/*
 * Stand-in for EmbedIO's WebServer with its own listener (HttpListenerMode.EmbedIO), which needs no
 * URL reservation: a TcpListener on each prefix's address and port. It reads the request line and
 * headers, hands the request to the first module whose base route starts its path, turns a request
 * no module serves, or an HttpException, into a call of the HTTP exception handler, then writes the
 * status line, Content-Type, Content-Length and the body and closes the connection.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using EmbedIO.WebApi;

namespace EmbedIO
{
    public enum HttpListenerMode
    {
        EmbedIO
    }

    public enum HttpVerbs
    {
        Get
    }

    public delegate Task HttpExceptionHandlerCallback(IHttpContext context, IHttpException exception);

    public interface IHttpContext
    {
        HttpRequest Request { get; }

        HttpResponse Response { get; }
    }

    public class HttpRequest
    {
        public string HttpMethod { get; internal set; }

        public Uri Url { get; internal set; }
    }

    public class HttpResponse
    {
        private readonly MemoryStream _body = new MemoryStream();

        public int StatusCode { get; set; } = 200;

        public string ContentType { get; set; }

        /// <summary>
        /// The reason phrase, from the name of the status code.
        /// </summary>
        public string StatusDescription => Regex.Replace(((HttpStatusCode)StatusCode).ToString(), "(?<=[a-z])(?=[A-Z])", " ");

        public Stream OutputStream => _body;

        internal async Task SendAsync(Stream stream)
        {
            var head = new StringBuilder($"HTTP/1.1 {StatusCode} {StatusDescription}\r\n");
            if (ContentType != null)
            {
                head.Append($"Content-Type: {ContentType}\r\n");
            }
            head.Append($"Content-Length: {_body.Length}\r\nConnection: close\r\n\r\n");
            await stream.WriteAsync(Encoding.ASCII.GetBytes(head.ToString()));
            await stream.WriteAsync(_body.ToArray());
        }
    }

    public interface IHttpException
    {
        int StatusCode { get; }
    }

    public class HttpException : Exception, IHttpException
    {
        public int StatusCode { get; }

        public HttpException(int statusCode)
        {
            StatusCode = statusCode;
        }
    }

    public static class HttpExceptionHandler
    {
        /// <summary>
        /// Answers with the status code and its description as plain text.
        /// </summary>
        public static async Task Default(IHttpContext context, IHttpException exception)
        {
            context.Response.StatusCode = exception.StatusCode;
            context.Response.ContentType = "text/plain";
            var body = Encoding.UTF8.GetBytes($"{exception.StatusCode} {context.Response.StatusDescription}");
            await context.Response.OutputStream.WriteAsync(body);
        }
    }

    public static class HttpContextExtensions
    {
        public static async Task SendDataAsync(this IHttpContext context, object data)
        {
            context.Response.ContentType = "application/json";
            var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(data));
            await context.Response.OutputStream.WriteAsync(body);
        }
    }

    public class WebServerOptions
    {
        public List<string> UrlPrefixes { get; } = new List<string>();

        public WebServerOptions WithUrlPrefix(string urlPrefix)
        {
            UrlPrefixes.Add(urlPrefix);
            return this;
        }

        /// <summary>
        /// EmbedIO, the only mode, serves on the stand-in's own listener.
        /// </summary>
        public WebServerOptions WithMode(HttpListenerMode mode)
        {
            return this;
        }
    }

    public class WebServer : IDisposable
    {
        private readonly WebServerOptions _options;
        private readonly List<(string BaseRoute, WebApiModule Module)> _modules = new List<(string, WebApiModule)>();
        private readonly List<TcpListener> _listeners = new List<TcpListener>();
        private bool _disposed;
        private HttpExceptionHandlerCallback _onHttpException = HttpExceptionHandler.Default;

        public WebServer(Func<WebServerOptions, WebServerOptions> configure)
        {
            _options = configure(new WebServerOptions());
        }

        public WebServer WithModule(string baseRoute, WebApiModule module)
        {
            _modules.Add((baseRoute.TrimEnd('/'), module));
            return this;
        }

        public void HandleHttpException(HttpExceptionHandlerCallback handler)
        {
            _onHttpException = handler;
        }

        /// <summary>
        /// Serves until Dispose.
        /// </summary>
        public async Task RunAsync()
        {
            var accepts = new List<Task>();
            foreach (var prefix in _options.UrlPrefixes.Select(x => new Uri(x)))
            {
                var address = IPAddress.TryParse(prefix.Host, out var parsed) ? parsed : prefix.IsLoopback ? IPAddress.Loopback : IPAddress.Any;
                var listener = new TcpListener(address, prefix.Port);
                listener.Start();
                _listeners.Add(listener);
                accepts.Add(AcceptAsync(listener, prefix));
            }
            await Task.WhenAll(accepts);
        }

        private async Task AcceptAsync(TcpListener listener, Uri prefix)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync();
                }
                catch (Exception) when (_disposed)
                {
                    return;
                }
                _ = HandleAsync(client, prefix);
            }
        }

        private async Task HandleAsync(TcpClient client, Uri prefix)
        {
            using (client)
            {
                var stream = client.GetStream();
                var reader = new StreamReader(stream, Encoding.ASCII);
                var requestLine = (await reader.ReadLineAsync())?.Split(' ');
                if (requestLine is null || requestLine.Length < 2)
                {
                    return;
                }
                while (!string.IsNullOrEmpty(await reader.ReadLineAsync()))
                {
                }
                var context = new HttpContext(requestLine[0], new Uri(prefix, requestLine[1]));
                try
                {
                    var path = context.Request.Url.AbsolutePath;
                    var handled = false;
                    foreach (var (baseRoute, module) in _modules.Where(x => path.StartsWith(x.BaseRoute + "/", StringComparison.OrdinalIgnoreCase)))
                    {
                        if (await module.HandleAsync(context, path.Substring(baseRoute.Length)))
                        {
                            handled = true;
                            break;
                        }
                    }
                    if (!handled)
                    {
                        throw new HttpException(404);
                    }
                }
                catch (HttpException exception)
                {
                    await _onHttpException(context, exception);
                }
                finally
                {
                    await context.Response.SendAsync(stream);
                }
            }
        }

        public void Dispose()
        {
            _disposed = true;
            foreach (var listener in _listeners)
            {
                listener.Stop();
            }
        }

        private class HttpContext : IHttpContext
        {
            public HttpContext(string httpMethod, Uri url)
            {
                Request = new HttpRequest { HttpMethod = httpMethod, Url = url };
            }

            public HttpRequest Request { get; }

            public HttpResponse Response { get; } = new HttpResponse();
        }
    }

    public static class WebServerExtensions
    {
        /// <summary>
        /// No module here uses sessions, so there is nothing to manage.
        /// </summary>
        public static WebServer WithLocalSessionManager(this WebServer server) => server;
    }
}
