// Stand-in for OWIN's OAuth bearer-token server (Microsoft.Owin.Security.OAuth, not served): a token
// endpoint that reads the posted form, asks the application's grant provider and answers with the
// token response or an OAuth error body such as {"error":"unknown_user"}.
using System;
using System.Collections.Specialized;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Web;
using System.Web.Routing;
using Newtonsoft.Json;

namespace OAuthBearerServer
{
    /// <summary>What a grant provider decides: an identity and its lifetimes, or an error code.</summary>
    public class TokenGrant
    {
        public ClaimsIdentity Identity { get; set; }

        public string Error { get; set; }

        public TimeSpan AccessLifetime { get; set; }

        public TimeSpan RefreshLifetime { get; set; }

        public static TokenGrant Refuse(string error)
        {
            return new TokenGrant { Error = error };
        }
    }

    /// <summary>The application's part of the token server: it checks what the client sent.</summary>
    public interface ITokenGrantProvider
    {
        /// <summary>grant_type=password (and the endpoint's own fields in form).</summary>
        Task<TokenGrant> GrantPasswordAsync(NameValueCollection form);

        /// <summary>grant_type=refresh_token: identity is what the refresh token carried.</summary>
        Task<TokenGrant> GrantRefreshTokenAsync(ClaimsIdentity identity, NameValueCollection form);
    }

    public class TokenEndpoint : HttpTaskAsyncHandler, IRouteHandler
    {
        private readonly Func<ITokenGrantProvider> _providerFactory;

        /// <summary>providerFactory is called once per token request, while the request is current.</summary>
        public TokenEndpoint(Func<ITokenGrantProvider> providerFactory)
        {
            _providerFactory = providerFactory;
        }

        public IHttpHandler GetHttpHandler(RequestContext requestContext)
        {
            return this;
        }

        public override bool IsReusable => true;

        public override async Task ProcessRequestAsync(HttpContext context)
        {
            var response = context.Response;
            if (context.Request.HttpMethod != "POST")
            {
                Write(response, 405, new { error = "invalid_request" });
                return;
            }
            var form = context.Request.Form;
            var provider = _providerFactory();
            TokenGrant grant;
            switch (form["grant_type"])
            {
                case "password":
                    grant = await provider.GrantPasswordAsync(form);
                    break;
                case "refresh_token":
                    var identity = BearerTokens.ReadRefreshToken(form["refresh_token"] ?? "");
                    grant = identity == null
                        ? TokenGrant.Refuse("invalid_grant")
                        : await provider.GrantRefreshTokenAsync(identity, form);
                    break;
                default:
                    grant = TokenGrant.Refuse("unsupported_grant_type");
                    break;
            }
            if (grant.Error != null)
            {
                Write(response, 400, new { error = grant.Error });
                return;
            }
            Write(response, 200, BearerTokens.Issue(grant.Identity, grant.AccessLifetime, grant.RefreshLifetime));
        }

        private static void Write(HttpResponse response, int status, object body)
        {
            response.StatusCode = status;
            response.ContentType = "application/json";
            response.Headers["Cache-Control"] = "no-cache";
            response.Write(JsonConvert.SerializeObject(body));
        }
    }
}
