/*
 * Stand-in for EmbedIO's WebServer on System.Net.HttpListener: it hands each request to the first
 * module whose base route starts its path, and turns a request no module serves, or an
 * HttpException, into a call of the HTTP exception handler.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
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
        HttpListenerRequest Request { get; }

        HttpListenerResponse Response { get; }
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
        /// Every mode serves on System.Net.HttpListener here.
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
        private readonly HttpListener _listener = new HttpListener();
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
            foreach (var prefix in _options.UrlPrefixes)
            {
                _listener.Prefixes.Add(prefix);
            }
            _listener.Start();
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }
                _ = HandleAsync(new HttpContext(context));
            }
        }

        private async Task HandleAsync(HttpContext context)
        {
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
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            if (_listener.IsListening)
            {
                _listener.Stop();
            }
            _listener.Close();
        }

        private class HttpContext : IHttpContext
        {
            private readonly HttpListenerContext _context;

            public HttpContext(HttpListenerContext context)
            {
                _context = context;
            }

            public HttpListenerRequest Request => _context.Request;

            public HttpListenerResponse Response => _context.Response;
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
