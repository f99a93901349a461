// Stand-in for OWIN's OAuth bearer-token server (Microsoft.Owin.Security.OAuth, not served): the
// tokens it issues carry the user's claims and their expiry, protected with the data protection API
// of this user account (Mono keeps its key under $HOME), as OWIN's own protector does off IIS.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;

namespace OAuthBearerServer
{
    public static class BearerTokens
    {
        public const string AuthenticationType = "Bearer";
        private const string AccessPurpose = "access_token";
        private const string RefreshPurpose = "refresh_token";

        /// <summary>
        /// The token response body: access and refresh tokens, their type and lifetime.
        /// </summary>
        public static Dictionary<string, object> Issue(ClaimsIdentity identity, TimeSpan accessLifetime, TimeSpan refreshLifetime)
        {
            var issued = DateTime.UtcNow;
            return new Dictionary<string, object>
            {
                { "access_token", Protect(identity, issued + accessLifetime, AccessPurpose) },
                { "token_type", "bearer" },
                { "expires_in", (long)accessLifetime.TotalSeconds },
                { "refresh_token", Protect(identity, issued + refreshLifetime, RefreshPurpose) },
                { "userName", identity.FindFirst(ClaimTypes.Name)?.Value },
                { ".issued", issued.ToString("R") },
                { ".expires", (issued + accessLifetime).ToString("R") }
            };
        }

        /// <summary>The identity a valid, unexpired access token carries; null otherwise.</summary>
        public static ClaimsIdentity ReadAccessToken(string token)
        {
            return Unprotect(token, AccessPurpose);
        }

        /// <summary>The identity a valid, unexpired refresh token carries; null otherwise.</summary>
        public static ClaimsIdentity ReadRefreshToken(string token)
        {
            return Unprotect(token, RefreshPurpose);
        }

        /// <summary>
        /// Makes the bearer token of the request (Authorization header, or access_token in the
        /// query as the SignalR client sends it) the request's user.
        /// </summary>
        public static void Authenticate(HttpContext context)
        {
            var header = context.Request.Headers["Authorization"];
            var token = header != null && header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)
                ? header.Substring(7).Trim()
                : context.Request.QueryString["access_token"];
            // Without a valid token the request's user is anonymous, as OWIN leaves it.
            var identity = (string.IsNullOrEmpty(token) ? null : ReadAccessToken(token)) ?? new ClaimsIdentity();
            var principal = new ClaimsPrincipal(identity);
            context.User = principal;
            Thread.CurrentPrincipal = principal;
        }

        private static string Protect(ClaimsIdentity identity, DateTime expiresUtc, string purpose)
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream, Encoding.UTF8))
            {
                writer.Write(expiresUtc.Ticks);
                var claims = identity.Claims.ToList();
                writer.Write(claims.Count);
                foreach (var claim in claims)
                {
                    writer.Write(claim.Type);
                    writer.Write(claim.Value);
                }
                writer.Flush();
                var data = ProtectedData.Protect(stream.ToArray(), Encoding.UTF8.GetBytes(purpose), DataProtectionScope.CurrentUser);
                return HttpServerUtility.UrlTokenEncode(data);
            }
        }

        private static ClaimsIdentity Unprotect(string token, string purpose)
        {
            try
            {
                var data = ProtectedData.Unprotect(HttpServerUtility.UrlTokenDecode(token), Encoding.UTF8.GetBytes(purpose), DataProtectionScope.CurrentUser);
                using (var reader = new BinaryReader(new MemoryStream(data), Encoding.UTF8))
                {
                    if (new DateTime(reader.ReadInt64(), DateTimeKind.Utc) < DateTime.UtcNow)
                    {
                        return null;
                    }
                    var identity = new ClaimsIdentity(AuthenticationType);
                    for (int count = reader.ReadInt32(); count > 0; count--)
                    {
                        identity.AddClaim(new Claim(reader.ReadString(), reader.ReadString()));
                    }
                    return identity;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
