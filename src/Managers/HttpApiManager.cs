/*
 * Calls the proxy service's HTTP API with JSON. The base address comes from the ServiceAddress
 * setting in appsettings.json; the bearer token is the one IdentityManager hands on. Every public
 * call answers null when the request fails.
 */
using Lantatro.App.AbpModels;
using Lantatro.App.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace Lantatro.App.Managers
{
    public class HttpApiManager
    {
        public const string SETTINGS_FILE = "appsettings.json";

        private readonly HttpClient _client;

        public HttpApiManager(Uri baseAddress)
        {
            _client = new HttpClient { BaseAddress = baseAddress, Timeout = TimeSpan.FromSeconds(15) };
        }

        /// <summary>
        /// The ServiceAddress setting that ships beside the program.
        /// </summary>
        public static Uri GetServiceAddress()
        {
            var settings = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, SETTINGS_FILE)));
            return new Uri((string)settings["ServiceAddress"]);
        }

        public void SetJwtToken(JwtToken token)
        {
            _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token.AccessToken);
        }

        public async Task<PagedResult<Proxy>> GetEffectiveProxyListAsync(int skipCount, int maxResultCount, ProxyListRequest request)
        {
            return (await SendAsync<PagedResult<Proxy>>(HttpMethod.Get, $"api/proxies?{Query(skipCount, maxResultCount, request)}")).Value;
        }

        public async Task<PagedResult<History>> GetHistoryProxyListAsync(int skipCount, int maxResultCount, HistoryListRequest request)
        {
            return (await SendAsync<PagedResult<History>>(HttpMethod.Get, $"api/histories?{Query(skipCount, maxResultCount, request)}")).Value;
        }

        public async Task<PagedResult<Announce>> GetAnnounceListAsync(int skipCount, int maxResultCount)
        {
            return (await SendAsync<PagedResult<Announce>>(HttpMethod.Get, $"api/announcements?{Query(skipCount, maxResultCount, null)}")).Value;
        }

        public async Task<Customer> GetMeAsync()
        {
            return (await SendAsync<Customer>(HttpMethod.Get, "api/customer/me")).Value;
        }

        public async Task<HttpTunnelToken> GetHttpTunnelTokenAsync(Guid proxyId)
        {
            return (await SendAsync<HttpTunnelToken>(HttpMethod.Post, $"api/proxies/{proxyId}/tunnel-token")).Value;
        }

        public async Task<History> EditRemarkAsync(Guid historyId, string remark)
        {
            return (await SendAsync<History>(HttpMethod.Put, $"api/histories/{historyId}/remark", new { Remark = remark })).Value;
        }

        public async Task<UserProfile> GetUserProfileAsync()
        {
            return (await SendAsync<UserProfile>(HttpMethod.Get, "api/profile")).Value;
        }

        /// <summary>
        /// Success is false with the status code, or the error, as ErrorCode when the request fails.
        /// </summary>
        internal async Task<HttpResult<T>> SendAsync<T>(HttpMethod method, string uri, object body = null)
        {
            try
            {
                using var request = new HttpRequestMessage(method, uri);
                if (body is not null)
                {
                    request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                }
                using var response = await _client.SendAsync(request);
                if (!response.IsSuccessStatusCode)
                {
                    return new HttpResult<T>(default, false, $"{(int)response.StatusCode}");
                }
                var json = await response.Content.ReadAsStringAsync();
                return new HttpResult<T>(JsonConvert.DeserializeObject<T>(json), true, null);
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException || ex is JsonException)
            {
                return new HttpResult<T>(default, false, ex.Message);
            }
        }

        /// <summary>
        /// The paging and every non-empty field of the request as a query string.
        /// </summary>
        private static string Query(int skipCount, int maxResultCount, object request)
        {
            var fields = request is null ? Enumerable.Empty<JProperty>() : JObject.FromObject(request).Properties();
            return string.Join("&", fields
                .Where(x => !string.IsNullOrEmpty((string)x.Value))
                .Select(x => $"{x.Name}={Uri.EscapeDataString((string)x.Value)}")
                .Prepend($"SkipCount={skipCount}&MaxResultCount={maxResultCount}"));
        }
    }
}
