using System.Threading.Tasks;
using System.Web.Http;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.ViewModels.AccountViewModels;
using Zenlelin.Domain.Core.ViewModels.AccountViewModels.UserModels;

namespace Zenlelin.Web.Controllers
{
    /// <summary>
    /// All actions need sign-in except those marked [AllowAnonymous], which overrides the
    /// class-level [Authorize].
    /// </summary>
    [Authorize]
    [RoutePrefix("api/Account")]
    public class AccountController : ApiController
    {
        /// <summary>
        /// Each request gets its own controller and so its own ServiceFactory.
        /// </summary>
        private readonly ServiceFactory _services = new ServiceFactory();

        /// <summary>A signed-in user registers a user of the same company (the service needs one).</summary>
        [Authorize]
        [HttpPost]
        [Route("Register")]
        public async Task<IHttpActionResult> Register([FromBody] RegisterAccountViewModel model)
        {
            await _services.AccountService.RegisterUserAsync(model);
            return Ok();
        }

        /// <summary>
        /// Open without sign-in. The credentials come in the body and the service's answer is
        /// returned.
        /// </summary>
        [AllowAnonymous]
        [HttpPost]
        [Route("IsTwoFactorEnabledForUser")]
        public async Task<IHttpActionResult> IsTwoFactorEnabledForUser([FromBody] UserCredentialsViewModel userCredentials)
        {
            return Ok(await _services.AccountService.IsTwoFactorEnabledForUserAsync(userCredentials));
        }

        [HttpPost]
        [Route("ChangePassword")]
        public async Task<IHttpActionResult> ChangePassword([FromBody] ChangePasswordViewModel model)
        {
            await _services.AccountService.ChangePassword(model);
            return Ok();
        }

        /// <summary>
        /// Open without sign-in, unlike ChangePassword, which needs an authenticated caller.
        /// </summary>
        [AllowAnonymous]
        [HttpPost]
        [Route("ChangeExpiredPassword")]
        public async Task<IHttpActionResult> ChangeExpiredPassword([FromBody] ChangeExpiredPasswordViewModel model)
        {
            await _services.AccountService.ChangeExpiredPassword(model);
            return Ok();
        }

        [HttpGet]
        [Route("IsPasswordExpired")]
        public async Task<IHttpActionResult> IsPasswordExpired(string userId)
        {
            return Ok(await _services.AccountService.IsPasswordExpired(userId));
        }

        [HttpPost]
        [Route("SetTwoFactorEnabled")]
        public async Task<IHttpActionResult> SetTwoFactorEnabled([FromBody] SetTwoFactorViewModel setTwoFactor)
        {
            await _services.AccountService.SetTwoFactorEnabledAsync(setTwoFactor);
            return Ok();
        }

        [HttpPost]
        [Route("GenerateTwoFactorAuthenticationCodes")]
        public async Task<IHttpActionResult> GenerateTwoFactorAuthenticationCodes(string email)
        {
            return Ok(await _services.AccountService.GenerateTwoFactorAuthenticationCodesAsync(email));
        }

        [HttpPost]
        [Route("ValidateTwoFactorAuthenticationCode")]
        public async Task<IHttpActionResult> ValidateTwoFactorAuthenticationCode([FromBody] ValidateTwoFactorAuthViewModel validateTwoFactorAuthenticationModel)
        {
            return Ok(await _services.AccountService.ValidateTwoFactorAuthenticationCodeAsync(validateTwoFactorAuthenticationModel));
        }

        /// <summary>
        /// ConfirmEmail, ForgotPassword and ResetPassword are open without sign-in. Removing
        /// [AllowAnonymous] would put them behind the class-level [Authorize].
        /// </summary>
        [AllowAnonymous]
        [HttpPost]
        [Route("ConfirmEmail")]
        public async Task<IHttpActionResult> ConfirmEmail([FromBody] ConfirmEmailViewModel model)
        {
            await _services.AccountService.ConfirmEmailAsync(model);
            return Ok();
        }

        [HttpPost]
        [Route("DeleteAccount")]
        public async Task<IHttpActionResult> DeleteAccount(string uid)
        {
            await _services.AccountService.DeleteAccountAsync(uid);
            return Ok();
        }

        [AllowAnonymous]
        [HttpPost]
        [Route("ForgotPassword")]
        public async Task<IHttpActionResult> ForgotPassword([FromBody] ForgotPasswordViewModel model)
        {
            await _services.AccountService.ForgotPasswordAsync(model);
            return Ok();
        }

        [HttpGet]
        [Route("GetAllRoles")]
        public async Task<IHttpActionResult> GetAllRoles()
        {
            return Ok(await _services.AccountService.GetAllRoles());
        }

        /// <summary>
        /// Each show flag defaults to true, so a flag left out of the query string includes that
        /// part. Send false to leave it out.
        /// </summary>
        [HttpGet]
        [Route("GetUserDisplayModelById")]
        public async Task<IHttpActionResult> GetUserDisplayModelById(string uid, bool showMachines = true, bool showMonitorTags = true, bool showPlaylists = true)
        {
            return Ok(await _services.AccountService.GetUserDisplayModelByIdAsync(uid, showMachines, showMonitorTags, showPlaylists));
        }

        [HttpGet]
        [Route("GetUserDisplayModelsByCompany")]
        public async Task<IHttpActionResult> GetUserDisplayModelsByCompany()
        {
            return Ok(await _services.AccountService.GetUserDisplayModelsByCompanyAsync());
        }

        [HttpGet]
        [Route("GetUsersByCategoryManager")]
        public async Task<IHttpActionResult> GetUsersByCategoryManager()
        {
            return Ok(await _services.AccountService.GetUsersByCategoryManagerAsync());
        }

        [HttpGet]
        [Route("GetUserPersonalDataViewModelsFilteredByEmail")]
        public async Task<IHttpActionResult> GetUserPersonalDataViewModelsFilteredByEmail(string emailFilter)
        {
            return Ok(await _services.AccountService.GetUserPersonalDataViewModelsFilteredByEmail(emailFilter));
        }

        [AllowAnonymous]
        [HttpPost]
        [Route("ResetPassword")]
        public async Task<IHttpActionResult> ResetPassword([FromBody] ResetPasswordViewModel model)
        {
            await _services.AccountService.ResetPasswordAsync(model);
            return Ok();
        }

        [HttpPost]
        [Route("UpdateProfile")]
        public async Task<IHttpActionResult> UpdateProfile([FromBody] UpdateProfileViewModel model)
        {
            return Ok(await _services.AccountService.UpdateProfileAsync(model));
        }

        [HttpPost]
        [Route("UpdateUser")]
        public async Task<IHttpActionResult> UpdateUser([FromBody] UpdateAccountViewModel model)
        {
            await _services.AccountService.UpdateUserAsync(model);
            return Ok();
        }

        [HttpPost]
        [Route("ChangeStatus")]
        public async Task<IHttpActionResult> ChangeStatus([FromBody] ChangeAccountStatusViewModel model)
        {
            return Ok(await _services.AccountService.ChangeStatus(model));
        }

        [HttpGet]
        [Route("GetCalendarType")]
        public async Task<IHttpActionResult> GetCalendarType()
        {
            return Ok(await _services.AccountService.GetCalendarTypeAsync());
        }

        /// <summary>
        /// apiTokenId must parse as an int from the query string.
        /// </summary>
        [HttpGet]
        [Route("GetApiTokenById")]
        public async Task<IHttpActionResult> GetApiTokenById(int apiTokenId)
        {
            return Ok(await _services.AccountService.GetApiTokenByIdAsync(apiTokenId));
        }

        [HttpGet]
        [Route("GetUserApiTokens")]
        public async Task<IHttpActionResult> GetUserApiTokens(string userId)
        {
            return Ok(await _services.AccountService.GetUserApiTokensAsync(userId));
        }

        /// <summary>
        /// tokenName and userId come from the query string, and the service's result is returned as
        /// the body.
        /// </summary>
        [HttpPost]
        [Route("AddUserApiToken")]
        public async Task<IHttpActionResult> AddUserApiToken(string tokenName, string userId)
        {
            return Ok(await _services.AccountService.AddUserApiTokenAsync(tokenName, userId));
        }

        [HttpPost]
        [Route("RevokeUserApiToken")]
        public async Task<IHttpActionResult> RevokeUserApiToken(int apiTokenId)
        {
            await _services.AccountService.RevokeUserApiTokenAsync(apiTokenId);
            return Ok();
        }

        [HttpPost]
        [Route("AcceptLegalConsent")]
        public async Task<IHttpActionResult> AcceptLegalConsent()
        {
            await _services.AccountService.AcceptLegalConsentAsync();
            return Ok();
        }

        [HttpGet]
        [Route("GetLegalConsent")]
        public async Task<IHttpActionResult> GetLegalConsent()
        {
            return Ok(await _services.AccountService.GetLegalConsentAsync());
        }

        /// <summary>
        /// The LegalConsent entity itself is bound from the JSON body.
        /// </summary>
        [HttpPost]
        [Route("AddLegalConsent")]
        public async Task<IHttpActionResult> AddLegalConsent([FromBody] LegalConsent legalConsent)
        {
            await _services.AccountService.AddLegalConsentAsync(legalConsent);
            return Ok();
        }
    }
}
