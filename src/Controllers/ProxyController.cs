/*
 * Serves a GET /ping route on the EmbedIO server that always answers with an ok result carrying
 * "pong".
 */
using EmbedIO;
using EmbedIO.Routing;
using EmbedIO.WebApi;
using Lantatro.App.Models;

namespace Lantatro.App.Controllers
{
    public class ProxyController : WebApiController
    {
        [Route(HttpVerbs.Get, "/ping")]
        public ApiResult Ping()
        {
            return ApiResult.Ok("pong");
        }
    }
}
