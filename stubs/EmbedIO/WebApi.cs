/*
 * Stand-in for EmbedIO's Web API: a module that routes requests to the methods of its controllers
 * by their Route attributes and sends what they return as JSON.
 */
using EmbedIO.Routing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace EmbedIO.Routing
{
    [AttributeUsage(AttributeTargets.Method)]
    public class RouteAttribute : Attribute
    {
        public HttpVerbs Verb { get; }

        public string Route { get; }

        public RouteAttribute(HttpVerbs verb, string route)
        {
            Verb = verb;
            Route = route;
        }
    }
}

namespace EmbedIO.WebApi
{
    public abstract class WebApiController
    {
        public IHttpContext HttpContext { get; internal set; }
    }

    public class WebApiModule
    {
        private readonly List<Func<WebApiController>> _controllers = new List<Func<WebApiController>>();

        public WebApiModule WithController<TController>() where TController : WebApiController, new()
        {
            _controllers.Add(() => new TController());
            return this;
        }

        /// <summary>
        /// Returns false when no controller method has this verb and route.
        /// </summary>
        internal async Task<bool> HandleAsync(IHttpContext context, string route)
        {
            foreach (var factory in _controllers)
            {
                var controller = factory();
                var method = controller.GetType().GetMethods().FirstOrDefault(x =>
                    x.GetCustomAttribute<RouteAttribute>() is { } attribute &&
                    string.Equals(attribute.Verb.ToString(), context.Request.HttpMethod, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(attribute.Route, route, StringComparison.OrdinalIgnoreCase));
                if (method is null)
                {
                    continue;
                }
                controller.HttpContext = context;
                await context.SendDataAsync(method.Invoke(controller, null));
                return true;
            }
            return false;
        }
    }

    public static class WebApiModuleExtensions
    {
        public static WebServer WithWebApi(this WebServer server, string baseRoute, Action<WebApiModule> configure)
        {
            var module = new WebApiModule();
            configure(module);
            return server.WithModule(baseRoute, module);
        }
    }
}
