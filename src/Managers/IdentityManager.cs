/*
 * Signs users in and up against the service, and keeps the token and the remembered user name and
 * password as protected text through ApplicationManager.
 */
using Lantatro.App.Models;
using Newtonsoft.Json;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace Lantatro.App.Managers
{
    public class IdentityManager
    {
        private const string JWT_TOKEN_FILE = ".limitproxy.token";
        private const string USER_SECRET_FILE = ".limitproxy.secret";

        private readonly HttpApiManager _httpApi;

        public IdentityManager(HttpApiManager httpApi)
        {
            _httpApi = httpApi;
        }

        /// <summary>
        /// Null when the server refuses the user name and password.
        /// </summary>
        public async Task<JwtToken> AuthorizeAsync(string username, string password)
        {
            var result = await _httpApi.SendAsync<JwtToken>(HttpMethod.Post, "api/account/login", new { UserName = username, Password = password });
            return result.Value;
        }

        public async Task<bool> UserCreateAsync(UserCreate user)
        {
            var result = await _httpApi.SendAsync<object>(HttpMethod.Post, "api/account/register", new { user.UserName, user.Password, user.Email });
            return result.Success;
        }

        public async Task<bool> CheckNetworkAsync()
        {
            return (await _httpApi.SendAsync<object>(HttpMethod.Get, "api/ping")).Success;
        }

        /// <summary>
        /// Hands the saved token on to HttpApiManager; false when there is none or it has expired.
        /// </summary>
        public async Task<bool> InitializeJwtTokenAsync()
        {
            var token = await LoadJwtTokenAsync();
            if (token is null || token.IsExpired)
            {
                return false;
            }
            _httpApi.SetJwtToken(token);
            return true;
        }

        public static async Task SaveJwtTokenAsync(JwtToken token)
        {
            await ApplicationManager.SaveProtectTextAsync(JsonConvert.SerializeObject(token), JWT_TOKEN_FILE);
        }

        public static async Task ClearJwtTokenAsync()
        {
            await DeleteAsync(JWT_TOKEN_FILE);
        }

        public static async Task SaveUserSecretAsync(string username, string password)
        {
            await ApplicationManager.SaveProtectTextAsync(JsonConvert.SerializeObject(new UserLogin { UserName = username, Password = password }), USER_SECRET_FILE);
        }

        public static async Task ClearUserSecretAsync()
        {
            await DeleteAsync(USER_SECRET_FILE);
        }

        /// <summary>
        /// Both null when nothing is remembered.
        /// </summary>
        public static async Task<(string username, string password)> LoadUserSecretAsync()
        {
            var text = await ApplicationManager.LoadProtectTextAsync(USER_SECRET_FILE);
            var secret = string.IsNullOrEmpty(text) ? null : JsonConvert.DeserializeObject<UserLogin>(text);
            return (secret?.UserName, secret?.Password);
        }

        public static async Task<string> GetIdentityRoleAsync()
        {
            return (await LoadJwtTokenAsync())?.Role;
        }

        private static async Task<JwtToken> LoadJwtTokenAsync()
        {
            var text = await ApplicationManager.LoadProtectTextAsync(JWT_TOKEN_FILE);
            return string.IsNullOrEmpty(text) ? null : JsonConvert.DeserializeObject<JwtToken>(text);
        }

        private static Task DeleteAsync(string fileName)
        {
            File.Delete(Path.Combine(ApplicationManager.GetDataFolder(), fileName));
            return Task.CompletedTask;
        }
    }
}
