/*
 * Carries the token endpoint's JSON under its wire names. AuthenticationManager overwrites
 * ExpiresAt with local now plus ExpiresIn seconds, and TokenManager stores the whole object and
 * checks ExpiresAt.
 */
using Newtonsoft.Json;
using System;

namespace AldeLix.Services.Auth
{
    public class TokenModel
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }


        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }

        [JsonProperty(".expires")]
        public DateTime ExpiresAt { get; set; }

        [JsonProperty("expires_in")]
        public double ExpiresIn { get; set; }

        [JsonProperty("token_type")]
        public string TokenType { get; set; }

        [JsonProperty("UserId")]
        public string UserId { get; set; }
    }
}
