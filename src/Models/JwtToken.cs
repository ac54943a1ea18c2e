/*
 * The access token the server signs a user in with. Its role and expiry are read from the JWT's
 * payload claims "role" and "exp".
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Text;

namespace Lantatro.App.Models
{
    public class JwtToken
    {
        public string AccessToken { get; set; }

        [JsonIgnore]
        public string Role => (string)Payload?["role"];

        [JsonIgnore]
        public bool IsExpired => Payload?["exp"] is not JValue exp ||
                                 DateTimeOffset.FromUnixTimeSeconds((long)exp) <= DateTimeOffset.UtcNow;

        private JObject Payload
        {
            get
            {
                var parts = AccessToken?.Split('.');
                if (parts?.Length != 3)
                {
                    return null;
                }
                // Base64url without padding.
                var payload = parts[1].Replace('-', '+').Replace('_', '/');
                payload = payload.PadRight((payload.Length + 3) / 4 * 4, '=');
                return JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload)));
            }
        }
    }
}
