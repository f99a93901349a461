/*
 * Sets out the account operations that callers can await. They cover passwords (change,
 * expired-password change and expiry check, forgot and reset), two-factor setup and code checks,
 * email confirmation, registration, profile and status updates, and deletion. They also list roles
 * and users, create and revoke per-user API tokens, and record legal consent.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Zenlelin.Domain.Core.ViewModels.AccountViewModels;
using Zenlelin.Domain.Core.ViewModels.AccountViewModels.UserModels;
using Microsoft.AspNet.Identity.EntityFramework;
using Zenlelin.Domain.Core.Enumerations;
using Zenlelin.Domain.Core.Entities;

namespace Zenlelin.Services.Interfaces
{
    public interface IAccountService
    {
        Task ChangePassword(ChangePasswordViewModel model);
        Task ChangeExpiredPassword(ChangeExpiredPasswordViewModel model);
        Task<bool> IsPasswordExpired(string userId);
        Task SetTwoFactorEnabledAsync(SetTwoFactorViewModel setTwoFactor);
        /// <summary>
        /// Two-factor state is asked for by a credentials model, while codes are generated by email
        /// and then checked through a separate validation model.
        /// </summary>
        Task<bool> IsTwoFactorEnabledForUserAsync(UserCredentialsViewModel userCredentials);
        Task<TwoFactorAuthCodesViewModel> GenerateTwoFactorAuthenticationCodesAsync(string email);
        Task<bool> ValidateTwoFactorAuthenticationCodeAsync(ValidateTwoFactorAuthViewModel validateTwoFactorAuthenticationModel);
        Task ConfirmEmailAsync(ConfirmEmailViewModel model);
        Task DeleteAccountAsync(string uid);
        Task ForgotPasswordAsync(ForgotPasswordViewModel model);
        Task<List<IdentityRole>> GetAllRoles();
        /// <summary>
        /// All three flags default to true, so a call with only the user id asks for machines,
        /// monitor tags and playlists alike.
        /// </summary>
        Task<DisplayAccountViewModel> GetUserDisplayModelByIdAsync(string uid, bool showMachines = true, bool showMonitorTags = true, bool showPlaylists = true);
        /// <summary>
        /// Neither this method nor the next takes a company or user argument, so the caller does
        /// not choose which users are read.
        /// </summary>
        Task<List<DisplayAccountViewModel>> GetUserDisplayModelsByCompanyAsync();
        Task<List<DisplayAccountViewModel>> GetUsersByCategoryManagerAsync();
        Task<List<PersonalDataViewModel>> GetUserPersonalDataViewModelsFilteredByEmail(string emailFilter);
        Task RegisterUserAsync(RegisterAccountViewModel model);
        Task ResetPasswordAsync(ResetPasswordViewModel model);
        Task<DisplayAccountViewModel> UpdateProfileAsync(UpdateProfileViewModel model);
        Task UpdateUserAsync(UpdateAccountViewModel model);
        /// <summary>
        /// Unlike UpdateUserAsync, this returns the account's display model after the change.
        /// </summary>
        Task<DisplayAccountViewModel> ChangeStatus(ChangeAccountStatusViewModel model);
        Task<CalendarType> GetCalendarTypeAsync();
        Task<ApiToken> GetApiTokenByIdAsync(int apiTokenId);
        Task<List<ApiToken>> GetUserApiTokensAsync(string userId);
        /// <summary>
        /// Returns a view model, not the ApiToken entity that GetApiTokenByIdAsync and
        /// GetUserApiTokensAsync give back.
        /// </summary>
        Task<UserApiTokenViewModel> AddUserApiTokenAsync(string tokenName, string userId);
        Task RevokeUserApiTokenAsync(int apiTokenId);
        /// <summary>
        /// Takes no user argument, while AddLegalConsentAsync takes a whole LegalConsent entity.
        /// </summary>
        Task AcceptLegalConsentAsync();
        Task<LegalConsent> GetLegalConsentAsync();
        Task AddLegalConsentAsync(LegalConsent legalConsent);
    }
}
