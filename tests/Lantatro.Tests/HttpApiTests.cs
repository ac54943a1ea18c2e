using EmbedIO;
using EmbedIO.WebApi;
using Lantatro.App.Controllers;
using Lantatro.App.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Lantatro.Tests;

public class HttpApiTests
{
    /// <summary>Built as MainViewModel.CreateWebServer builds it.</summary>
    private static WebServer CreateWebServer(string url)
    {
        var server = new WebServer(x => x.WithUrlPrefix(url).WithMode(HttpListenerMode.EmbedIO))
            .WithLocalSessionManager()
            .WithWebApi("/api", x => x.WithController<ProxyController>());
        server.HandleHttpException(async (context, exception) =>
        {
            context.Response.StatusCode = exception.StatusCode;
            if (exception.StatusCode == 404)
            {
                await context.SendDataAsync(ApiResult.Fail("Error"));
            }
            else
            {
                await HttpExceptionHandler.Default(context, exception);
            }
        });
        return server;
    }

    [Fact]
    public async Task PingAnswersPongAndAnUnknownRouteAnswers404()
    {
        var url = $"http://127.0.0.1:{Peers.FreePort()}/";
        using var server = CreateWebServer(url);
        _ = server.RunAsync();
        using var http = new HttpClient();

        var ping = await http.GetAsync(url + "api/ping");
        var ok = JObject.Parse(await ping.Content.ReadAsStringAsync());
        Assert.Equal(200, (int)ping.StatusCode);
        Assert.True(ok.Value<bool>("Status"));
        Assert.Equal("pong", ok.Value<string>("Data"));

        var missing = await http.GetAsync(url + "api/nothing");
        var fail = JsonConvert.DeserializeObject<ApiResult>(await missing.Content.ReadAsStringAsync());
        Assert.Equal(404, (int)missing.StatusCode);
        Assert.Equal((false, "Error"), (fail.Status, fail.Message));
    }
}
