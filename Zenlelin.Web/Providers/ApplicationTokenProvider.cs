using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Claims;
using System.Threading.Tasks;
using log4net;
using Microsoft.AspNet.Identity;
using OAuthBearerServer;
using Zenlelin.Common.Domain.Constants.Licensing;
using Zenlelin.Common.Encryption;
using Zenlelin.Domain.Core.Constants.Desktop;
using Zenlelin.Domain.Core.Constants.Web;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.Enumerations;
using Zenlelin.Domain.Core.ViewModels.AccountViewModels.UserModels;
using File = System.IO.File;

namespace Zenlelin.Web.Providers
{
    /// <summary>
    /// Checks what the token endpoints receive: the web sign-in (/token), the agent's
    /// (/desktopToken), a device paired by code (/androidToken, private_code) and API tokens
    /// (/apiToken, api_token). Error codes are those the agent's AuthenticationManager reads.
    /// </summary>
    public class ApplicationTokenProvider : ITokenGrantProvider
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly string _endpoint;
        private readonly ServiceFactory _services;

        public ApplicationTokenProvider(string endpoint, ServiceFactory services)
        {
            _endpoint = endpoint;
            _services = services;
        }

        public async Task<TokenGrant> GrantPasswordAsync(NameValueCollection form)
        {
            var userName = form["username"];
            var user = await _services.UserManager.FindByNameAsync(userName ?? "");
            if (user == null || !await IsCredentialValidAsync(user, form))
            {
                _log.Info($"GrantPasswordAsync - refused {userName} at {_endpoint}");
                return TokenGrant.Refuse(AuthResponseMessagesConstants.GatewayUnknownUserMessage);
            }
            var refusal = await RefusalAsync(user);
            if (refusal != null)
            {
                return TokenGrant.Refuse(refusal);
            }
            if (_endpoint != WebConstants.ApiTokenEndpoint && _endpoint != WebConstants.AndroidClientTokenEndpoint && user.TwoFactorEnabled &&
                (string.IsNullOrEmpty(form["code_digit"]) || !await _services.AccountService.ValidateTwoFactorAuthenticationCodeAsync(
                    new ValidateTwoFactorAuthViewModel { Email = userName, Password = form["password"], Code = form["code_digit"] })))
            {
                return TokenGrant.Refuse(AuthResponseMessagesConstants.GatewayInvalidCode);
            }
            return await GrantAsync(user);
        }

        public async Task<TokenGrant> GrantRefreshTokenAsync(ClaimsIdentity identity, NameValueCollection form)
        {
            var user = await _services.UserManager.FindByIdAsync(identity.FindFirst(ClaimsKeysConstants.UserIdentifier)?.Value ?? "");
            if (user == null)
            {
                return TokenGrant.Refuse(AuthResponseMessagesConstants.GatewayInvalidGrantMessage);
            }
            return await RefusalAsync(user) is string refusal ? TokenGrant.Refuse(refusal) : await GrantAsync(user);
        }

        private async Task<bool> IsCredentialValidAsync(ApplicationUser user, NameValueCollection form)
        {
            var hasher = _services.UserManager.PasswordHasher;
            if (_endpoint == WebConstants.AndroidClientTokenEndpoint)
            {
                // ClientService.ConnectDevice keeps the code it sends the device in this file.
                var stored = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data\\privateCode.txt");
                return !string.IsNullOrEmpty(form["private_code"]) && File.Exists(stored) &&
                    EncDec.Encrypt(File.ReadAllText(stored), true, LicensingConstants.EncDecRenmeMexSecretKey) == form["private_code"];
            }
            if (_endpoint == WebConstants.ApiTokenEndpoint)
            {
                var apiToken = form["api_token"] ?? "";
                var tokens = await _services.UnitOfWork.UserRepository.GetUserApiTokensAsync(user.Id);
                return tokens.Any(token => hasher.VerifyHashedPassword(token.ApiTokenHash, apiToken) != PasswordVerificationResult.Failed);
            }
            return hasher.VerifyHashedPassword(user.PasswordHash, form["password"] ?? "") != PasswordVerificationResult.Failed;
        }

        private async Task<string> RefusalAsync(ApplicationUser user)
        {
            if (!user.IsActive)
            {
                return AuthResponseMessagesConstants.GatewayDeletedUserMessage;
            }
            if (user.AccountStatus == AccountStatus.Disabled)
            {
                return AuthResponseMessagesConstants.GatewayAccountDisabled;
            }
            if (user.ShouldConfirmEmail && !user.EmailConfirmed)
            {
                return AuthResponseMessagesConstants.GatewayUnconfirmedUserMessage;
            }
            if (await _services.AccountService.IsPasswordExpired(user.Id))
            {
                return AuthResponseMessagesConstants.GatewayPasswordExpiredMessage;
            }
            return null;
        }

        private async Task<TokenGrant> GrantAsync(ApplicationUser user)
        {
            var identity = new ClaimsIdentity(BearerTokens.AuthenticationType);
            identity.AddClaim(new Claim(ClaimTypes.Name, user.UserName));
            identity.AddClaim(new Claim(ClaimsKeysConstants.UserIdentifier, user.Id));
            identity.AddClaim(new Claim(ClaimsKeysConstants.UserEmail, user.Email ?? ""));
            identity.AddClaim(new Claim(ClaimsKeysConstants.UserLoggedOn, DateTime.UtcNow.ToString("o")));
            identity.AddClaim(new Claim(ClaimsKeysConstants.ShouldAcceptLegalConsent, (user.ShouldAcceptLegalConsent && !user.IsLegalConsentAccepted).ToString()));
            // Which endpoint signed the client in: the hub tells web users from agents by it.
            identity.AddClaim(new Claim(ClaimTypes.AuthenticationMethod, _endpoint));
            foreach (var role in await _services.UserManager.GetRolesAsync(user.Id))
            {
                identity.AddClaim(new Claim(ClaimsKeysConstants.UserRoles, role));
                identity.AddClaim(new Claim(ClaimTypes.Role, role));
            }
            var isAgent = _endpoint == WebConstants.DesktopClientTokenEndpoint;
            return new TokenGrant
            {
                Identity = identity,
                AccessLifetime = TimeSpan.FromDays(_endpoint == WebConstants.AndroidClientTokenEndpoint
                    ? WebConstants.AndroidTokenExpirationDelayInDays
                    : isAgent ? WebConstants.AgentTokenExpirationDelayInDays : WebConstants.GatewayTokenExpirationDelayInDays),
                RefreshLifetime = TimeSpan.FromDays(_endpoint == WebConstants.AndroidClientTokenEndpoint
                    ? WebConstants.AndroidTokenExpirationDelayInDays
                    : isAgent ? WebConstants.AgentRefreshTokenExpirationDelayInDays : WebConstants.GatewayRefreshTokenExpirationDelayInDays)
            };
        }
    }
}
