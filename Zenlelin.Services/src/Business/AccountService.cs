/*
 * Manages accounts for a multi-company web app built on ASP.NET Identity: listing users and roles,
 * registering, editing, disabling and soft-deleting accounts, password flows, TOTP two-factor
 * setup, API tokens and legal consent. Public methods read the caller's id, company and name from
 * the current-user service and run permission checks before changing anything. Those checks are an
 * admin lookup in the user repository plus creator and company matching. After the Identity user
 * is saved, private Update… helpers compare the requested machine, monitor, playlist, tag and
 * category assignments with the stored ones and write only the difference. Session-affecting
 * changes are pushed over the SignalR hub as token-update or relogin messages to groups named by
 * machine physical address, and web relogin goes through the Dapper user service. Mails are HTML
 * bodies built here and sent through the user manager, with links based on the current request's
 * referrer.
 */
using AutoMapper;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using System.Text;
using System.Net.Mail;
using Zenlelin.Domain.Core.ViewModels.AccountViewModels;
using log4net;
using Zenlelin.Services.Interfaces;
using Zenlelin.Services.Constants;
using Zenlelin.Infrastructure.Interfaces;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.Exceptions;
using Microsoft.AspNet.Identity.EntityFramework;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.SignalR;
using System.Web;
using System.Configuration;
using System.Web.Configuration;
using Google.Authenticator;
using Zenlelin.Domain.Core.ViewModels.AccountViewModels.UserModels;
using Zenlelin.Domain.Core.Common.MonitorKey;
using Zenlelin.Domain.Core.Enumerations;
using Zenlelin.Domain.Core.Constants.Web;
using Zenlelin.Common.Registry;
using Zenlelin.Common.Helpers;
using System.IO;
using System.Data;
using Zenlelin.Common;
using File = System.IO.File;

namespace Zenlelin.Services.Business
{
    /// <summary>
    /// Every collaborator is injected; the class keeps no per-request state of its own, so the
    /// caller's identity always comes from the current-user service at the moment a method runs.
    /// </summary>
    public class AccountService : IAccountService
    {
        #region Fields
        
        /// <summary>
        /// Gives the acting user's id, company id and user name; nearly every method reads it for
        /// permission checks, company filtering and the "by user" part of log lines.
        /// </summary>
        private readonly ICurrentUserDataService     _currentUserDataService;
        /// <summary>
        /// SignalR hub used to push UpdateToken and ReloginDesktop messages; agents are addressed
        /// through groups named by the machine's physical address.
        /// </summary>
        private readonly IHubContext                    _gatewayHubContext;
        private readonly ILog                           _log;
        private readonly IMapper                        _mapper;
        private readonly IMachineService                _machineService;
        private readonly IPlayerService                 _playerService;
        private readonly IPlaylistService               _playlistService;
        private readonly RoleManager<IdentityRole> _roleManager;
        private readonly IUnitOfWork                    _unitOfWork;
        /// <summary>
        /// Supplies ForceUserRelogin, which is called when a password reset, an on-behalf password
        /// change or a disable must end the user's web session.
        /// </summary>
        private readonly IUserDapperService             _userDapperService;
        private readonly UserManager<ApplicationUser>   _userManager;
        private readonly IMonitorTagService             _monitorTagService;
        private readonly IDeviceCategoriesService       _deviceCategoriesService;

        #endregion

        #region Constructors

        /// <summary>
        /// Only stores the dependencies; no lookups or validation happen at construction time.
        /// </summary>
        public AccountService(
            UserManager<ApplicationUser> userManager,
            RoleManager<IdentityRole> roleManager,
            IUnitOfWork unitOfWork,
            ILog log,
            IMapper mapper,
            IUserDapperService userDapperService,
            ICurrentUserDataService currentUserDataService,
            IPlayerService playerService,
            IPlaylistService playlistService,
            IHubContext gatewayHubContext,
            IMachineService machineService,
            IMonitorTagService monitorTagService,
            IDeviceCategoriesService deviceCategoriesService)
        {
            _playerService           = playerService;
            _roleManager             = roleManager;
            _userManager             = userManager;
            _unitOfWork              = unitOfWork;
            _log                     = log;
            _mapper                  = mapper;
            _userDapperService       = userDapperService;
            _currentUserDataService  = currentUserDataService;
            _playlistService         = playlistService;
            _gatewayHubContext       = gatewayHubContext;
            _machineService          = machineService;
            _monitorTagService       = monitorTagService;
            _deviceCategoriesService = deviceCategoriesService;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Returns the roles the caller may hand out: every role is loaded into memory, then
        /// narrowed by the license and then by the caller's own role.
        /// </summary>
        public async Task<List<IdentityRole>> GetAllRoles()
        {
            var roles = _roleManager.Roles.ToList();

            // Feature names from the registry are lowered before comparing with the PDF feature
            // key, so a match needs that key constant to be lower case; a missing or empty record
            // is treated the same as a license without the PDF feature.
            var allowedFeatures = LicenseRegistryManager.GetAllowedFeaturesRegistryRecord();
            if (allowedFeatures == null ||
                allowedFeatures.Any() == false ||
                allowedFeatures
                .Select(x => x.ToLower())
                .Contains(WebConstants.PDFFeatureKey) == false)
            {
                // If key does not exist, allowe licensing lists all features except PDF
                var pdfAssigner = roles.FirstOrDefault(x => x.Name == "PDF Assigner");
                if (pdfAssigner != null)
                {
                    // Only the in-memory list loses the role; the role store itself is untouched,
                    // so existing holders of the role keep it.
                    roles.Remove(pdfAssigner);
                }
            }

            // Non-administrators get just the Editor role, which fits
            // ValidateAbilityToManageAccountRolesAsync refusing them Administrator when they save
            // a user.
            var currentUserIsAdmin = await _unitOfWork.UserRepository.CheckUserIsAdmin(_currentUserDataService.UserId.Value);
            if (currentUserIsAdmin == false)
            {
                return roles.Where(r => r.Name == "Editor").ToList();
            }

            return roles;
        }

        /// <summary>
        /// Gets the user page display model.
        /// </summary>
        /// <param name="uid">The user id.</param>
        /// <returns></returns>
        public async Task<DisplayAccountViewModel> GetUserDisplayModelByIdAsync(string uid, bool showMachines = true, bool showMonitorTags = true, bool showPlaylists = true)
        {
            // The user is looked up by id in the Users queryable and the full display model is
            // built, with each optional section loaded only when its flag is true.
            var user = _userManager.Users.FirstOrDefault(x => x.Id == uid);
            return await BuildDisplayModel(user, showMachines, showMonitorTags, showPlaylists);
        }

        /// <summary>
        /// Gets the user display models by company asynchronous.
        /// </summary>
        /// <returns></returns>
        public async Task<List<DisplayAccountViewModel>> GetUserDisplayModelsByCompanyAsync()
        {
            // Only active users of the caller's company are listed, newest registration first.
            List<ApplicationUser> companyUsers = _userManager.Users
                .Where(x => x.CompanyId == _currentUserDataService.CompanyId.Value && x.IsActive)
                .OrderByDescending(x => x.DateRegistered)
                .ToList();

            var roleModels = new List<DisplayAccountViewModel>();
            var userIds = companyUsers.Select(u => u.Id).ToList();
            // Roles for all listed users come from one repository call and are matched per user in
            // memory, instead of one GetRolesAsync call per user.
            var usersRoles = await _unitOfWork.UserRepository.GetUsersRolesAsync(userIds);

            foreach (var user in companyUsers)
            {
                // isShortModel true makes BuildDisplayModel ignore the three show flags and load
                // just the short category list, keeping the list view cheap; roles are filled in
                // right after from the batch.
                var roleModel = await BuildDisplayModel(user,
                    showPlaylists: true,
                    showMachines: true,
                    showMonitorTags: true,
                    isShortModel: true);

                // The filter runs against the batch result; a user with no role rows gets an empty
                // sequence rather than null.
                roleModel.Roles = usersRoles.Where(ur => ur.UserId == user.Id).Select(ur => ur.RoleName);
                roleModels.Add(roleModel);
            }

            return roleModels;
        }

        /// <summary>
        /// Gets the user display models by the category manager currnet user with category filtering asynchronous.
        /// </summary>
        /// <returns></returns>
        public async Task<List<DisplayAccountViewModel>> GetUsersByCategoryManagerAsync()
        {
            // The IsActive test binds only to the creator clause, so the caller's own record is
            // always included even if inactive. Example: caller X created active Y and inactive Z,
            // so the list holds X and Y, newest first.
            List<ApplicationUser> companyUsers = _userManager.Users
                .Where(u => (u.CreatorUserId == _currentUserDataService.UserId.Value && u.IsActive) || u.Id == _currentUserDataService.UserId.Value)
                .OrderByDescending(u => u.DateRegistered)
                .ToList();

            var roleModels = new List<DisplayAccountViewModel>();
            var userIds = companyUsers.Select(u => u.Id).ToList();
            var usersRoles = await _unitOfWork.UserRepository.GetUsersRolesAsync(userIds);

            foreach (var user in companyUsers)
            {
                var roleModel = await BuildDisplayModel(user,
                    showPlaylists: true,
                    showMachines: true,
                    showMonitorTags: true,
                    isShortModel: true);

                roleModel.Roles = usersRoles.Where(ur => ur.UserId == user.Id).Select(ur => ur.RoleName);
                roleModels.Add(roleModel);
            }

            return roleModels;
        }

        /// <summary>
        /// Gets the user personal data view models filtered by email asynchronous.
        /// </summary>
        /// <param name="emailFilter">The email filter.</param>
        /// <returns></returns>
        public async Task<List<PersonalDataViewModel>> GetUserPersonalDataViewModelsFilteredByEmail(string emailFilter)
        {
            var companyUserModels = new List<ApplicationUser>();

            string currentUserId = _currentUserDataService.UserId.Value;

            // Administrators search every active user except themselves; everyone else is limited
            // to users linked to their own device categories.
            if ((await _userManager.GetRolesAsync(currentUserId)).Contains("Administrator"))
            {
                companyUserModels = GetUsersExceptCurrentUser(emailFilter);
            }
            else
            {
                companyUserModels = await GetUsersRelatedToCurrentUserCategories(emailFilter);
            }

            // Only identity, name, language and company fields are projected, so no roles, hashes
            // or relations leave this method.
            List<PersonalDataViewModel> searchResults = companyUserModels.Select(x => new PersonalDataViewModel
            {
                Id = x.Id,
                Email = x.Email,
                FirstName = x.FirstName,
                LastName = x.LastName,
                Language = x.Language,
                CompanyId = x.CompanyId
            }).ToList();

            return searchResults;
        }

        /// <summary>
        /// Registers this user asynchronous.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <exception cref="ArgumentException"></exception>
        public async Task RegisterUserAsync(RegisterAccountViewModel model)
        {
            _log.Info("RegisterUserAsync - Registration of the user "
                + model.Email + " by user " + _currentUserDataService.UserName.Value);
            // The referrer is read up front and later becomes the base of the confirmation link; a
            // request without a referrer makes WebBaseLink throw when a confirmation mail is
            // needed.
            var referrer = HttpContext.Current.Request.UrlReferrer;

            // The role check runs before anything is written, so a non-admin asking for
            // Administrator fails with no side effects.
            await ValidateAbilityToManageAccountRolesAsync(model.Roles);

            // Nullable flags from the model are compared with == true, so null counts as false.
            // The password date starts at now, which starts the expiry clock at registration, and
            // CreatorUserId lets the creating user manage this account later.
            var user = new ApplicationUser
            {
                UserName = model.Email,
                Email = model.Email,
                LastName = model.LastName,
                FirstName = model.FirstName,
                DateRegistered = DateTime.Now,
                CompanyId = _currentUserDataService.CompanyId.Value,
                Language = model.Language,
                IsMainDashboardAllowed = model.IsMainDashboardAllowed == true,
                HasAccessToRemoteControl = model.HasAccessToRemoteControl == true,
                HasAccessToDisconnectAgents = model.HasAccessToDisconnectAgents == true,
                TwoFactorEnabled = model.TwoFactorEnabled == true,
                ShouldConfirmEmail = model.ShouldConfirmEmail == true,
                ShouldPasswordExpire = model.ShouldPasswordExpire == true,
                ShouldAcceptLegalConsent = model.ShouldAcceptLegalConsent == true,
                IsLegalConsentAccepted = false,
                LastPasswordUpdateDate = DateTime.Now,
                LastLoginDate = DateTime.Now,
                EmailConfirmed = model.EmailConfirmed == true,
                LastReloginAffectingUpdate = DateTime.Now,
                IsActive = true,
                AccountStatus = AccountStatus.Enabled,
                CreatorUserId = _currentUserDataService.UserId.Value
            };

            // An inactive account with the same email is one soft-deleted by DeleteAccountAsync;
            // it is hard-deleted here so the email can be reused. An active account is left alone,
            // and CreateAsync then rejects the duplicate user name.
            var registeredUser = await _userManager.FindByEmailAsync(user.Email);
            if (registeredUser != null && registeredUser.IsActive == false)
            {
                await _userManager.DeleteAsync(registeredUser);

                var userMachineRelations = new List<UserMachineRelation>()
                {
                    new UserMachineRelation()
                    {
                        UserId = registeredUser.Id,
                    }
                };

                // Machine assignments of the removed account are cleared through a relation that
                // carries only its old user id.
                await _unitOfWork.MachinesRepository.RemoveUserMachineRelationsAsync(userMachineRelations);

                _log.Info("RegisterUserAsync - Deleted the user " + model.Email);
            }

            // On failure only the first Identity error goes into the ArgumentException, while the
            // update paths join every error with " | ".
            IdentityResult result = await _userManager.CreateAsync(user, model.Password);
            if (result.Succeeded == true)
            {
                _log.Info("RegisterUserAsync - Registered the user " + model.Email
                    + " by user " + _currentUserDataService.UserName.Value);

                foreach (var role in model.Roles)
                {
                    // Roles are added one at a time after creation, because AddToRoleAsync needs
                    // the stored user id.
                    await _userManager.AddToRoleAsync(user.Id, role);
                }

                // For a new user there are no stored relations, so each diff helper simply adds
                // everything requested. Machine relations are saved before playlist sharing, whose
                // machine-access check reads them.
                await UpdateUserMonitorRelations(user.Id, model.AvailableScreenKeys);
                await UpdateUserMachineRelations(user.Id, model.AvailableMachines);
                await UpdateUserSharedPlaylistRelations(user.Id, model.SharedPlaylistsIds);
                await UpdateUserSharedAllPlaylists(user.Id, model.UserIdsSharedAllPlaylists);
                await UpdateUserSharedMonitorTagRelations(user.Id, model.SharedMonitorTagsIds);
                await UpdateUserDeviceCategories(user.Id, model.AvailableCategories);

                // The confirmation mail is sent only when the account requires it; otherwise
                // EmailConfirmed as given by the model stands.
                if (user.ShouldConfirmEmail)
                {
                    // Send an email with this link
                    await SendComfirmationEmailAsync(user.Id, referrer);
                }
            }
            else
            {
                throw new ArgumentException(result.Errors.FirstOrDefault());
            }
        }

        /// <summary>
        /// Determines whether [is password expired asynchronous] [the specified user identifier].
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <returns>
        ///   <c>true</c> if [is password expired asynchronous] [the specified user identifier]; otherwise, <c>false</c>.
        /// </returns>
        public async Task<bool> IsPasswordExpired(string userId)
        {
            // Missing, disabled or inactive users report false, so this check never asks an
            // account that cannot sign in to change its password.
            var applicationUser = await _userManager.FindByIdAsync(userId);

            if (applicationUser == null ||
                applicationUser.AccountStatus == AccountStatus.Disabled ||
                !applicationUser.IsActive)
            {
                return false;
            }

            if (applicationUser.ShouldPasswordExpire)
            {
                // Expired once local now passes the last update plus
                // DefaultPasswordExpirationDays. Example: with a limit of 30 days and an update at
                // 10:00 on day 1, the password counts as expired from just after 10:00 on day 31.
                if (DateTime.Now > applicationUser.LastPasswordUpdateDate.AddDays(ValueConstants
                    .DefaultPasswordExpirationDays))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Sets the two factor enabled.
        /// </summary>
        /// <param name="setTwoFactor">The set two factor.</param>
        /// <returns></returns>
        public async Task SetTwoFactorEnabledAsync(SetTwoFactorViewModel setTwoFactor)
        {
            _log.Info(string.Format("SetTwoFactorEnabledAsync - Setting 2FA into {0} for {1} ",
                setTwoFactor.IsEnabled, setTwoFactor.Email) + "by user " + _currentUserDataService.UserName.Value);

            // The account is found by email; an unknown email throws RecordNotFoundException
            // before anything changes, and only the two-factor flag is written.
            var user = await _userManager.FindByEmailAsync(setTwoFactor.Email);
            if (user == null)
            {
                throw new RecordNotFoundException(ExceptionMessagesWebConstants.UserNotFound);
            }
            user.TwoFactorEnabled = setTwoFactor.IsEnabled;
            await _userManager.UpdateAsync(user);

            _log.Info(string.Format("SetTwoFactorEnabledAsync - Setted 2FA into {0} for {1} ", setTwoFactor.IsEnabled,
                setTwoFactor.Email) + "by user " + _currentUserDataService.UserName.Value);
        }

        /// <summary>
        /// Determines whether [is two factor enabled for user asynchronous] [the specified user credentials].
        /// </summary>
        /// <param name="userCredentials">The user credentials.</param>
        /// <returns></returns>
        public async Task<bool> IsTwoFactorEnabledForUserAsync(UserCredentialsViewModel userCredentials)
        {
            // FindAsync checks the password as well, so wrong credentials give false, the same
            // answer as an account without two-factor.
            var user = await _userManager.FindAsync(userCredentials.Email, userCredentials.Password);
            if (user == null ||
                user.AccountStatus == AccountStatus.Disabled ||
                !user.IsActive)
            {
                return false;
            }

            return user.TwoFactorEnabled;
        }

        /// <summary>
        /// Generates Two factor authentication code asynchronous.
        /// </summary>
        /// <param name="email"></param>
        /// <returns></returns>
        public async Task<TwoFactorAuthCodesViewModel> GenerateTwoFactorAuthenticationCodesAsync(string email)
        {
            // Disabled or inactive accounts are reported as not found, so no setup code is issued
            // for them.
            var user = await _userManager.FindByEmailAsync(email);
            if (user == null ||
                user.AccountStatus == AccountStatus.Disabled ||
                !user.IsActive)
            {
                throw new RecordNotFoundException(ExceptionMessagesWebConstants.UserNotFound);
            }

            // The TOTP secret is the user id followed by the TwoFactorAuthSubKey app setting, as
            // UTF-8 bytes. ValidateTwoFactorAuthenticationCodeAsync rebuilds the same string, so
            // changing either part invalidates every authenticator already enrolled.
            string gaSubkey = WebConfigurationManager.AppSettings["TwoFactorAuthSubKey"];
            byte[] secret = ConvertSecretToBytes(user.Id + gaSubkey, false);

            var tfa = new TwoFactorAuthenticator();
            // The setup result holds both a QR image URL and a manual entry key for the same
            // secret, and both are returned so the user can enrol either way.
            var setupInfo = tfa.GenerateSetupCode("RenmeMex", user.Email, secret, 50, true);

            return new TwoFactorAuthCodesViewModel {QRCode = setupInfo.QrCodeSetupImageUrl, ManualCode = setupInfo.ManualEntryKey};
        }

        /// <summary>
        /// Validate Two factor authentication code asynchronous.
        /// </summary>
        /// <param name="validateTwoFactorAuthenticationModel"></param>
        /// <returns></returns>
        public async Task<bool> ValidateTwoFactorAuthenticationCodeAsync(ValidateTwoFactorAuthViewModel validateTwoFactorAuthenticationModel)
        {
            // Email and password are checked again with the code, so a correct PIN alone is not
            // enough; a disabled or inactive account throws instead of returning false.
            var user = await _userManager.FindAsync(validateTwoFactorAuthenticationModel.Email, validateTwoFactorAuthenticationModel.Password);
            if (user == null ||
                user.AccountStatus == AccountStatus.Disabled ||
                !user.IsActive)
            {
                throw new RecordNotFoundException(ExceptionMessagesWebConstants.UserNotFound);
            }

            string gaSubkey = WebConfigurationManager.AppSettings["TwoFactorAuthSubKey"];
            string totpKey = user.Id + gaSubkey;
            var tfa = new TwoFactorAuthenticator();
            // The false argument tells the library the key is plain text rather than Base32, which
            // matches the UTF-8 bytes used when the setup code was generated.
            var isPinCorrect = tfa.ValidateTwoFactorPIN(totpKey, validateTwoFactorAuthenticationModel.Code, false);

            return isPinCorrect;
        }

        /// <summary>
        /// Confirms the email asynchronous.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <exception cref="ArgumentException"></exception>
        public async Task ConfirmEmailAsync(ConfirmEmailViewModel model)
        {
            _log.Info("ConfirmEmailAsync - Confirmation of the user's " + model?.UserId + " email");


            string confirmationToken  = model.Code;
            // Identity validates the token against the user's current security stamp; any failure
            // becomes one ArgumentException with all errors joined by " | ".
            IdentityResult identityConfirmResult  = await _userManager.ConfirmEmailAsync(model.UserId, confirmationToken );

            if (identityConfirmResult.Succeeded == false)
            {
                throw new ArgumentException(string.Join(" | ", identityConfirmResult .Errors));
            }
        }

        /// <summary>
        /// Updates the User.
        /// </summary>
        /// <param name="model">The update account view model.</param>
        /// <returns></returns>
        /// <exception cref="RecordNotFoundException">
        /// </exception>
        /// <exception cref="AccessRestrictedException">
        /// </exception>
        /// <exception cref="ArgumentException"></exception>
        public async Task UpdateUserAsync(UpdateAccountViewModel model)
        {
            _log.Info("UpdateUserAsync - Updating user " + model?.Email
                + " by user " + _currentUserDataService.UserName.Value);

            var targetUser = await _userManager.FindByIdAsync(model.Id);

            if (targetUser == null)
            {
                throw new RecordNotFoundException(ExceptionMessagesWebConstants.UserNotFound);
            }

            // Checks run in a fixed order: creator rules for non-admins, then the requested roles,
            // then same company. The first failing check throws before anything is written.
            await ValidateAbilityToManageAccountAsync(targetUser);

            await ValidateAbilityToManageAccountRolesAsync(model.Roles);

            if (_currentUserDataService.CompanyId.Value != targetUser.CompanyId)
                throw new AccessRestrictedException(ExceptionMessagesWebConstants.UserNotAllowedToEditProfilesFromDifferentCompany);

            // Example of the role diff: stored {Administrator, Editor} and requested {Editor,
            // Viewer} give rolesToRemove {Administrator} and rolesToAdd {Viewer}.
            var userRoles = await _userManager.GetRolesAsync(targetUser.Id);

            List<string> rolesToRemove = userRoles.Except(model.Roles).ToList();

            // Only when Administrator is among the removed roles must the model's OldPassword
            // match the target account's current hash; every other edit needs no password.
            ValidateAbilityToChangePassword(rolesToRemove, targetUser, model, ExceptionMessagesWebConstants.WrongCurrentPassword);

            List<string> rolesToAdd = model.Roles.Except(userRoles).ToList();

            // This must be computed before Email is overwritten below. In the example above, the
            // role change alone sets it true, which sends the agents a token update instead of a
            // plain screen refresh.
            bool isReloginForceNeeded = targetUser.Email != model.Email
                || rolesToRemove.Any() || rolesToAdd.Any();

            targetUser.FirstName = model.FirstName;
            targetUser.LastName = model.LastName;
            targetUser.UserName = model.Email;
            targetUser.Email = model.Email;
            targetUser.Language = model.Language;
            // Each nullable flag from the model becomes false when null, so leaving a flag out of
            // a request switches it off.
            targetUser.IsMainDashboardAllowed = model.IsMainDashboardAllowed == true;
            targetUser.HasAccessToRemoteControl = model.HasAccessToRemoteControl == true;
            targetUser.HasAccessToDisconnectAgents = model.HasAccessToDisconnectAgents == true;
            targetUser.TwoFactorEnabled = model.TwoFactorEnabled == true;
            targetUser.ShouldPasswordExpire = model.ShouldPasswordExpire == true;
            targetUser.ShouldAcceptLegalConsent = model.ShouldAcceptLegalConsent == true;
            
            var result = await _userManager.UpdateAsync(targetUser);
            if (result.Succeeded == true)
            {
                _log.Info("UpdateUserAsync - Updated user " + model?.Email
                    + " by user " + _currentUserDataService.UserName.Value);

                // Role changes run only after the profile update succeeded, through the
                // synchronous manager calls, one role per call.
                rolesToRemove.ForEach(role =>
                {
                    _userManager.RemoveFromRoles(targetUser.Id, role);
                });

                rolesToAdd.ForEach(role =>
                {
                    _userManager.AddToRoles(targetUser.Id, role);
                });

                // The user is re-read after the role writes so the relation updates that follow
                // work from the stored record.
                targetUser = await _userManager.FindByIdAsync(model.Id);

                await UpdateUserSharedPlaylistRelations(targetUser.Id, model.SharedPlaylistsIds.ToList());
                await UpdateUserSharedAllPlaylists(targetUser.Id, model.UserIdsSharedAllPlaylists);
                await UpdateUserMonitorRelations(targetUser.Id, model.AvailableScreenKeys);
                await UpdateUserMachineRelations(targetUser.Id, model.AvailableMachines);
                await UpdateUserSharedMonitorTagRelations(targetUser.Id, model.SharedMonitorTagsIds.ToList());
                await UpdateUserDeviceCategories(targetUser.Id, model.AvailableCategories);

                // A forced relogin asks every active machine of the user to fetch a new token;
                // otherwise the player service is asked to refresh the user's screens.
                if (isReloginForceNeeded)
                {
                    _log.Info("UpdateUserAsync - Forced user " + model.Email + " to update token and relogin");
                    await UpdateAgentTokens(model.Id);
                }
                else
                {
                    _playerService.RequestScreensRefresh(model.Id);
                }
            }
            else
            {
                throw new ArgumentException(string.Join(" | ", result.Errors));
            }
        }

        /// <summary>
        /// Changes the status of given user and all desktop accounts of the given user if required.
        /// </summary>
        /// <param name="model">The request model.</param>
        /// <returns></returns>
        /// <exception cref="RecordNotFoundException">
        /// </exception>
        /// <exception cref="AccessRestrictedException">
        /// </exception>
        public async Task<DisplayAccountViewModel> ChangeStatus(ChangeAccountStatusViewModel model)
        {
            _log.Info(string.Format("ChangeStatus - Changing the user's {0} account status to {1} ",
                model?.Id, model?.AccountStatus)
                + "by user " + _currentUserDataService.UserName.Value);

            
            ApplicationUser targetUser = await _userManager.FindByIdAsync(model.Id);

            if (targetUser == null)
            {
                throw new RecordNotFoundException(ExceptionMessagesWebConstants.UserNotFound);
            }

            await ValidateAbilityToManageAccountAsync(targetUser);

            if (_currentUserDataService.CompanyId.Value != targetUser.CompanyId)
                throw new AccessRestrictedException(ExceptionMessagesWebConstants.UserNotAllowedToEditProfilesFromDifferentCompany);

            // Requesting the status the account already has is rejected, so every successful call
            // is an actual transition.
            if (targetUser.AccountStatus == model.AccountStatus)
            {
                throw new ArgumentException(ExceptionMessagesWebConstants.AccountStatusAlreadyChanged);
            }
            targetUser.AccountStatus = model.AccountStatus;

            var result = await _userManager.UpdateAsync(targetUser);

            // Disabling forces a web relogin and then deals with the user's active machines:
            // desktops are told to relogin, and Android machines are handed to another
            // administrator.
            if (model.AccountStatus == AccountStatus.Disabled)
            {
                await _userDapperService.ForceUserRelogin(model.Id);

                await UpdateUserMachinesOwnership(model.Id);
                _log.Info("ChangeStatus - Disabled user's " + model?.Id
                    + " account by user " + _currentUserDataService.UserName.Value);
            }
            else if (model.AccountStatus == AccountStatus.Enabled)
            {
                _log.Info("ChangeStatus - Enabled user's " + model?.Id
                    + " account by user " + _currentUserDataService.UserName.Value);
            }

            if (result.Succeeded == true)
            {
                // The returned model is the full one, built from the in-memory entity that now
                // carries the new status.
                return await BuildDisplayModel(targetUser);
            }
            else
            {
                throw new ArgumentException(string.Join(" | ", result.Errors));
            }
        }

        /// <summary>
        /// Updates user profile. 
        /// </summary>
        /// <param name="model">The model.</param>
        /// <returns></returns>
        /// <exception cref="Exception">UpdateProfileAsync - User not found</exception>
        public async Task<DisplayAccountViewModel> UpdateProfileAsync(UpdateProfileViewModel model)
        {
            _log.Info("UpdateProfileAsync - Updating user's " + model?.Email + " profile"
                + " by user " + _currentUserDataService.UserName.Value);

            // Only the caller's own profile may be edited here; roles, permission flags and
            // relations are not touched, only names, email, language and two-factor.
            if (_currentUserDataService.UserId.Value != model.Id)
            {
                throw new AccessRestrictedException(ExceptionMessagesWebConstants.NoAccessToEditProfile);
            }

            ApplicationUser user = await _userManager.FindByIdAsync(model.Id);

            if (user == null)
                throw new RecordNotFoundException(ExceptionMessagesWebConstants.UserNotFound);

            user.FirstName = model.FirstName;
            user.LastName = model.LastName;
            user.Email = model.Email;
            // UserName follows Email, which the FindByNameAsync lookup in ResetPasswordAsync
            // depends on.
            user.UserName = model.Email;
            user.Language = model.Language;
            user.TwoFactorEnabled = model.TwoFactorEnabled == true;

            var result = await _userManager.UpdateAsync(user);
            if (result.Succeeded)
            {
                _log.Info("UpdateProfileAsync - Updated user's " + model?.Email + " account"
                    + " by user " + _currentUserDataService.UserName.Value);

                // The user is reloaded before mapping so the returned model reflects what was
                // saved.
                user = await _userManager.FindByIdAsync(model.Id);
                return await BuildDisplayModel(user);
            }
            else
            {
                throw new ArgumentException(String.Join(" | ", result.Errors));
            }
        }

        /// <summary>
        /// Disables user account.
        /// </summary>
        /// <param name="uid">The user id.</param>
        /// <returns></returns>
        /// <exception cref="Exception">DeleteAccountAsync - User not found</exception>
        /// <exception cref="ArgumentException">
        /// </exception>
        public async Task DeleteAccountAsync(string uid)
        {
            _log.Info("DeleteAccountAsync - Disabling user's " + uid
                + " account by user " + _currentUserDataService.UserName.Value);

            // Self-deletion is refused before any lookup or cleanup takes place.
            if (_currentUserDataService.UserId.Value == uid)
            {
                throw new ArgumentException(ExceptionMessagesWebConstants.NotAllowedDeletingYourOwnAccount);
            }

            var target = await _userManager.FindByIdAsync(uid);
            if (_currentUserDataService.CompanyId.Value != target.CompanyId)
                throw new AccessRestrictedException(ExceptionMessagesWebConstants.UserNotAllowedToDeleteAccountsFromDifferentCompany);

            // Files go first: the repository deletes the file rows and returns their titles, and
            // those files are removed from disk. Playlists, playlist links, whole-library shares
            // and tag shares follow, then the user's machines are handed over.
            await DeleteUserPlaylistsFilesAsync(uid);

            await _playlistService.DeletePlaylistByUserAsync(uid);
            await _unitOfWork.PlaylistsRepository.RemoveUserPlaylistsRelationsByUserAsync(uid);
            await _unitOfWork.PlaylistsRepository.RemoveUserAllPlaylistsSharingsAsync(uid);
            await _unitOfWork.MonitorTagRepository.UnShareAllMonitorTagsFromUserAsync(uid);

            await UpdateUserMachinesOwnership(uid);

            // Soft delete: the row stays with IsActive false, which hides it from the active-user
            // queries here and lets RegisterUserAsync replace it later with a new account on the
            // same email.
            target.IsActive = false;

            var result = await _userManager.UpdateAsync(target);
            if (result.Succeeded == true)
            {
                _log.Info("DeleteAccountAsync - Disabled user's " + uid + " account"
                    + " by user " + _currentUserDataService.UserName.Value);
            }
            else
            {
                throw new ArgumentException(String.Join(" | ", result.Errors));
            }
        }

        /// <summary>
        /// Forgots the password asynchronous.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <exception cref="ArgumentException"></exception>
        public async Task ForgotPasswordAsync(ForgotPasswordViewModel model)
        {
            _log.Info("ForgotPasswordAsync - Forgot user's " + model?.Email + " password");
            var referrer = HttpContext.Current.Request.UrlReferrer;

            var user = await _userManager.FindByEmailAsync(model.Email);
            // An unknown email throws ArgumentException rather than returning quietly.
            if (user == null)
            {
                throw new ArgumentException(ExceptionMessagesWebConstants.UserNotFound);
            }

            // When confirmation is required but still pending, the method returns as if a mail had
            // been sent.
            if (user.ShouldConfirmEmail)
            {
                if ((await _userManager.IsEmailConfirmedAsync(user.Id)) == false)
                {
                    // Don't reveal that user does not have an account because the method will act like the user exists in the system
                    return;
                }
                    
            }

            // The token is URL-encoded because it travels in the reset link's query string, and
            // ResetPasswordAsync receives it back as model.Code.
            var code = await _userManager.GeneratePasswordResetTokenAsync(user.Id);
            code = HttpUtility.UrlEncode(code);

            string body = BuildResetPassBody(user.UserName, WebBaseLink(referrer), user.Email, code);

            await _userManager.SendEmailAsync(user.Id, "Password reset request for RenmeMex", body);

            _log.Info("ForgotPasswordAsync - Sent email to " + model?.Email);
        }

        /// <summary>
        /// Resets the password asynchronous.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <exception cref="ArgumentException"></exception>
        public async Task ResetPasswordAsync(ResetPasswordViewModel model)
        {
            _log.Info("ResetPasswordAsync - Resetting user's " + model?.Email + " password");

            // The lookup is by user name, which this service keeps equal to the email; an unknown
            // name returns without error or mail.
            var user = await _userManager.FindByNameAsync(model.Email);
            if (user == null)
            {
                return;
            }
            var result = await _userManager.ResetPasswordAsync(user.Id, model.Code, model.Password);
            if (result.Succeeded)
            {
                // After a successful reset the user gets a notice mail, web sessions are forced to
                // relogin, and every active machine is asked to update its token.
                await SendPasswordChangedEmailAsync(user);

                _log.Info("ResetPasswordAsync - Resetted user's " + model?.Email + " password");
                await _userDapperService.ForceUserRelogin(user.Id);
                await UpdateAgentTokens(user.Id);
            }
            else
            {
                throw new ArgumentException(string.Join(" | ", result.Errors));
            }
        }

        /// <summary>
        /// Changes the password asynchronous.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <returns></returns>
        /// <exception cref="Exception">ChangePassword - User not found</exception>
        /// <exception cref="ArgumentException"></exception>
        public async Task ChangePassword(ChangePasswordViewModel model)
        {
            _log.Info("ChangePassword - Changing user's " + model?.UserId + " password");

            // With no UserId the caller changes their own password; with one, the target's
            // password is set without the old one being needed.
            var userId = model.UserId ?? _currentUserDataService.UserId.Value;

            var user = await _userManager.FindByIdAsync(userId);
            if (user == null)
            {
                throw new RecordNotFoundException(ExceptionMessagesWebConstants.UserNotFound);
            }

            // ValidatePasswords checks OldPassword only when it is supplied, and blocks reusing
            // the current password once it has expired.
            ValidatePasswords(user, model.OldPassword, model.NewPassword);

            IdentityResult result;
            if (model.UserId != null)
            {
                // A reset token is generated and spent at once, which replaces the password
                // without going through the old one.
                var code = await _userManager.GeneratePasswordResetTokenAsync(userId);
                result = await _userManager.ResetPasswordAsync(userId, code, model.NewPassword);
            }
            else
            {
                // For a self-change Identity verifies the old password again while changing it.
                result = await _userManager.ChangePasswordAsync(userId, model.OldPassword, model.NewPassword);
            }

            if (result.Succeeded == false)
            {
                throw new ArgumentException(string.Join(" | ", result.Errors));
            }

            // Restarts the expiry clock read by IsPasswordExpired and ValidatePasswords.
            user.LastPasswordUpdateDate = DateTime.Now;
            await _userManager.UpdateAsync(user);

            _log.Info("ChangePassword - Changed user's " + user?.Email + " password");

            // Only a change made on another user's behalf ends that user's web and agent sessions;
            // a self-change keeps the current sessions.
            if (model.UserId != null)
            {
                _log.Info("ChangePassword - Forced user " + user?.Email + " to relogin on the Web");
                await _userDapperService.ForceUserRelogin(userId);

                await UpdateAgentTokens(userId);

            }

            if (result.Succeeded == true)
            {
                await SendPasswordChangedEmailAsync(user);
            }
            else
            {
                throw new ArgumentException(string.Join(" | ", result.Errors));
            }
        }

        /// <summary>
        /// Changes the password For the user with expired password asynchronous.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="Exception">User not found</exception>
        public async Task ChangeExpiredPassword(ChangeExpiredPasswordViewModel model)
        {
            _log.Info("ChangeExpiredPassword - Changing user's " + model?.Email + " expired password");

            // FindAsync checks email and old password together, so this path serves users who
            // cannot sign in because the password expired but who still know it.
            var user = await _userManager.FindAsync(model.Email, model.OldPassword);
            if (user == null)
            {
                throw new RecordNotFoundException(ExceptionMessagesWebConstants.UserNotFound);
            }

            ValidatePasswords(user, model.OldPassword, model.NewPassword);

            IdentityResult result;

            if (user.Id != null)
            {
                // For a found user this sets the new password through a fresh reset token; the old
                // password was already checked by FindAsync.
                var code = await _userManager.GeneratePasswordResetTokenAsync(user.Id);
                result = await _userManager.ResetPasswordAsync(user.Id, code, model.NewPassword);
            }
            else
            {
                result = await _userManager.ChangePasswordAsync(user.Id, model.OldPassword, model.NewPassword);
            }

            if (result.Succeeded == false)
            {
                throw new ArgumentException(string.Join(" | ", result.Errors));
            }

            // Without this the same user would be reported expired again on the next sign-in,
            // since IsPasswordExpired reads this date.
            user.LastPasswordUpdateDate = DateTime.Now;
            await _userManager.UpdateAsync(user);

            if (result.Succeeded == true)
            {
                _log.Info("ChangeExpiredPassword - Changed user's " + model?.Email + " expired password");
                await SendPasswordChangedEmailAsync(user);
            }
            else
            {
                throw new ArgumentException(string.Join(" | ", result.Errors));
            }
        }

        /// <summary>
        /// Gets the type of the calendar.
        /// </summary>
        /// <returns></returns>
        public async Task<CalendarType> GetCalendarTypeAsync()
        {
            return await Task.Run(() =>
            {
                // The class name of the culture's calendar, such as GregorianCalendar, is matched
                // against the CalendarType member names; with no match the enum's default (zero)
                // value comes back.
                var calendarType = System.Globalization.CultureInfo.CurrentCulture.Calendar.GetType().Name;
                return ((CalendarType[])Enum.GetValues(typeof(CalendarType))).ToList().FirstOrDefault(x => x.ToString() == calendarType);
            });
        }

        /// <summary>
        /// Gets one API token.
        /// </summary>
        public async Task<ApiToken> GetApiTokenByIdAsync(int apiTokenId)
        {
            var userId = _currentUserDataService.UserId.Value;

            _log.Info("GetApiTokenByIdAsync - Getting API token for user " + userId);

            // Passing true requires the token to belong to the caller, even for administrators;
            // the hash is then blanked before returning.
            var apiToken = await _unitOfWork.UserRepository.GetUserApiTokenByIdAsync(apiTokenId);

            ValidateApiToken(apiToken, true);
            // The hash is blanked on the returned object itself, so callers never receive it.
            HideApiToken(apiToken);

            return apiToken;
        }

        /// <summary>
        /// Gets all the user's API tokens.
        /// </summary>
        public async Task<List<ApiToken>> GetUserApiTokensAsync(string userId)
        {
            _log.Info("GetUserApiTokensAsync - Getting API token for user " + userId);

            // Passing false means the per-token check rejects only null entries; hashes are
            // blanked before returning.
            var apiTokens = await _unitOfWork.UserRepository.GetUserApiTokensAsync(userId);

            ValidateApiTokens(apiTokens, false);
            HideApiTokens(apiTokens);

            return apiTokens;
        }

        /// <summary>
        /// Adds an API token for a user.
        /// </summary>
        public async Task<UserApiTokenViewModel> AddUserApiTokenAsync(string name, string userId)
        {
            _log.Info("AddUserApiTokenAsync - Adding API token for user " + userId + " by user " +
                _currentUserDataService.UserName.Value);

            // Callers may create tokens for themselves, and administrators for anyone; a null user
            // id is refused.
            await ValidateUser(userId);

            // A random GUID string is the secret and only its hash from the Identity password
            // hasher is stored, so the plain value is returned just this once and can never be
            // read back.
            var userApiToken = Guid.NewGuid().ToString();
            var apiTokenHash = _userManager.PasswordHasher.HashPassword(userApiToken);

            var addedToken = await _unitOfWork.UserRepository.AddUserApiTokenAsync(userId, name, apiTokenHash);

            _log.Info("AddUserApiTokenAsync - Added API token for user " + userId + " by user " +
                _currentUserDataService.UserName.Value);

            var apiTokenViewModel = new UserApiTokenViewModel
            {
                Id = addedToken.Id,
                UserId = addedToken.UserId,
                Name = addedToken.Name,
                DateCreated = addedToken.DateCreated,
                ApiToken = userApiToken
            };

            return apiTokenViewModel;
        }

        /// <summary>
        /// Revokes a user's API token.
        /// </summary>
        public async Task RevokeUserApiTokenAsync(int apiTokenId)
        {
            _log.Info($"RevokeUserApiTokenAsync - Revoking API token {apiTokenId} " +
                $"by user " + _currentUserDataService.UserName.Value);

            // The token must exist, and ValidateUser then requires the caller to own it or be an
            // administrator before it is deleted.
            var apiToken = await _unitOfWork.UserRepository.GetUserApiTokenByIdAsync(apiTokenId);
            ValidateApiToken(apiToken, false);
            await ValidateUser(apiToken.UserId);
            await _unitOfWork.UserRepository.DeleteApiTokensAsync(apiTokenId);

            _log.Info($"RevokeUserApiTokenAsync - Revoked API token {apiTokenId} " +
                $"by user " + _currentUserDataService.UserName.Value);
        }

        /// <summary>
        /// Lets the user accept legal consent.
        /// </summary>
        public async Task AcceptLegalConsentAsync()
        {
            string userId = _currentUserDataService.UserId.Value;
            _log.Info("AcceptLegalConsentAsync - Accepting the user's " + userId + " legal consent");

            // The repository records acceptance for the calling user only; there is no parameter
            // to accept on someone else's behalf.
            await _unitOfWork.UserRepository.AcceptLegalConsentAsync(userId);

            _log.Info("AcceptLegalConsentAsync - Accepted for user " + userId);
        }

        /// <summary>
        /// Gets the only existing legal consent.
        /// </summary>
        public async Task<LegalConsent> GetLegalConsentAsync()
        {
            _log.Info("GetLegalConsentAsync - Getting legal consent");
            // A single stored consent is read through GetOneAsync; no version or user filter is
            // applied.
            return await _unitOfWork.LegalConsentRepository.GetOneAsync();
        }

        /// <summary>
        /// Adds a legal consent.
        /// </summary>
        public async Task AddLegalConsentAsync(LegalConsent legalConsent)
        {
            _log.Info("AddLegalConsentAsync - Adding legal consent by user " + _currentUserDataService.UserName.Value);

            // The consent is stored as given, with only the acting user name logged around it.
            await _unitOfWork.LegalConsentRepository.AddAsync(legalConsent);

            _log.Info("AddLegalConsentAsync - Added legal consent by user " + _currentUserDataService.UserName.Value);
        }

        /// <summary>Forces the user of given id to relogin by changes the last relogin affecting update date
        /// and sends a relogin request for every user's player.</summary>
        private async Task ForceReloginUser(string userId)
        {
            await _userDapperService.ForceUserRelogin(userId);

            List<Machine> activeAccountUserMachines = await _machineService.GetActiveMachinesByUserAsync(userId);

            foreach (var machine in activeAccountUserMachines)
            {
                _gatewayHubContext.Clients.Group(machine.PhysicalAddress).ReloginDesktop("Your permissions were changed");
            }

            _log.Info("ForceReloginUser - Forced user " + userId + " to Relogin");
        }

        private async Task UpdateAllTokens(string userId)
        {
            await UpdateUserToken(userId);
            await UpdateAgentTokens(userId);
        }

        private async Task UpdateUserToken(string userId)
        {
            await _gatewayHubContext.Clients.Group(userId).UpdateToken();
            _log.Info("UpdateUserToken - Forced user " + userId + " to update token");
        }

        private async Task UpdateAgentToken(string machinePhysicalAddress)
        {
            // An empty address skips the push but is still logged as forced.
            if (!string.IsNullOrEmpty(machinePhysicalAddress))
            {
                await _gatewayHubContext.Clients.Group(machinePhysicalAddress).UpdateToken();

            }
            _log.Info("UpdateAgentToken - Forced machine " + machinePhysicalAddress + " to update token");
        }

        private async Task UpdateAgentTokens(string userId)
        {
            // Each active machine's group, named by its physical address, gets UpdateToken; a null
            // or empty machine list only logs.
            var machines = await _machineService.GetActiveMachinesByUserAsync(userId);

            if (machines != null && machines.Any())
            {
                foreach (var machine in machines)
                {
                    await _gatewayHubContext.Clients.Group(machine.PhysicalAddress).UpdateToken();
                }
            }
            _log.Info("UpdateAgentTokens - Forced user " + userId + " to update token");
        }

        /// <summary>
        /// Receives the roles being removed from UpdateUserAsync and demands the target's current
        /// password only when Administrator is among them.
        /// </summary>
        private void ValidateAbilityToChangePassword(ICollection<string> userRoles, ApplicationUser targetUser, UpdateAccountViewModel updateAccountViewModel, string message)
        {
            if (userRoles.Contains("Administrator"))
            {
                VerifyPassword(targetUser.PasswordHash, updateAccountViewModel.OldPassword, message);
            }
        }

        private void VerifyPassword(string currentPassword, string providedPassword, string message)
        {
            // Plain text is checked against the stored hash with the manager's hasher; only Failed
            // throws, so SuccessRehashNeeded passes.
            if (_userManager.PasswordHasher.VerifyHashedPassword(currentPassword, providedPassword) == PasswordVerificationResult.Failed)
            {
                throw new AccessRestrictedException(message);
            }
        }

        private bool VerifyPasswordHash(string currentPassword, string providedPassword)
        {
            // The same check returned as a bool; ValidatePasswords uses it to spot a new password
            // equal to the current one.
            if (_userManager.PasswordHasher.VerifyHashedPassword(currentPassword, providedPassword) == PasswordVerificationResult.Failed)
            {
                return false;
            }
            return true;
        }

        private async Task SendComfirmationEmailAsync(string targetUserId, Uri referrer)
        {
            // The token is URL-encoded for the query string; the link carries user id and code,
            // which ConfirmEmailAsync later receives back.
            string code = await _userManager.GenerateEmailConfirmationTokenAsync(targetUserId);
            code = HttpUtility.UrlEncode(code);

            string body = string.Format(
                @"Welcome to RenmeMex!<br/><br/>
                To activate your account, confirm your email:<br/><br/>
                {0}Account/ConfirmEmail?UserId={1}&Code={2}<br/><br/>
                This link expires in 24 hour(s).<br/><br/><br/>
                Didn’t request this? You can safely ignore this email—your password won’t change.<br/>
                Questions? Contact help@screenhub.example<br/><br/>
                Best regards,<br/>
                ScreenHub Team<br/>
                https://screenhub.example/", WebBaseLink(referrer), targetUserId, code);

            await _userManager.SendEmailAsync(targetUserId, "Confirm your email to activate RenmeMex", body);
        }

        private async Task SendPasswordChangedEmailAsync(ApplicationUser user)
        {
            // The full name fills both {0} places in the body, and the change time is server local
            // time in the current culture's format.
            string fullUserName = user.FirstName + " " + user.LastName;


            string body = string.Format(
                  @"Hi {0},<br/><br/>
                This is a confirmation that the password for your RenmeMex account ({0}) was changed on {1}.<br/><br/>
                If you didn’t make this change, contact your IT admin immediately or email help@screenhub.example so we can help secure your account.<br/><br/>
                Quick security tips:
                <ul>
                    <li>Don't share your password.</li>
                    <li>Use a strong, unique password.</li>
                    <li>Avoid reusing passwords across services.</li>
                </ul>
                Best regards,<br/>
                ScreenHub Team<br/>
                https://screenhub.example/", fullUserName, DateTime.Now);

            await _userManager.SendEmailAsync(user.Id, "Your RenmeMex password was changed", body);
        }

        private string BuildResetPassBody(string username, string angularhost, string email, string code)
        {
            // {1} is the web base from WebBaseLink; the link carries email and the encoded code
            // that ResetPasswordAsync reads back as model.Email and model.Code.
            return string.Format(@"<p>Hi,<br/>
                We received a request to reset the password for your RenmeMex account ({0}).</p>
                <p>Reset your password:</p>
                {1}Account/ResetPassword?Email={2}&Code={3}<br/>
                This link expires in 24 hour(s).</p>
                <p>Didn’t request this? You can safely ignore this email—your password won’t change.<br/>
                Questions? Contact help@screenhub.example</p><br/>
                Best regards,<br/>
                ScreenHub Team<br/>
                https://screenhub.example/", username, angularhost, email, code);
        }

        /// <summary>
        /// Builds the display model.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="showMachines">if set to <c>true</c> [show machines].</param>
        /// <param name="showMonitorTags">if set to <c>true</c> [show monitor tags].</param>
        /// <param name="showPlaylists">if set to <c>true</c> [show playlists].</param>
        /// <param name="isShortModel"></param>
        /// <returns></returns>
        private async Task<DisplayAccountViewModel> BuildDisplayModel(ApplicationUser entity, bool showMachines = true, bool showMonitorTags = true, bool showPlaylists = true, bool isShortModel = false)
        {
            // The mapper fills scalar fields. A short model adds only the short category list; a
            // full one adds shared tags, playlists and machines per flag, then roles, categories
            // and monitors.
            DisplayAccountViewModel model = _mapper.Map<DisplayAccountViewModel>(entity);

            if (isShortModel == false)
            {
                if (showMonitorTags == true)
                {
                    model.SharedMonitorTags = await _unitOfWork.MonitorTagRepository.GetAllMonitorTagsByUserIdAsync(entity.Id);
                }
                if (showPlaylists == true)
                {
                    model.SharedPlaylists = await _unitOfWork.PlaylistsRepository.GetPlaylistsSharedWithUserAsync(entity.Id);
                }
                if (showMachines == true)
                {
                    model.AvailableMachines = await _unitOfWork.MachinesRepository.GetByUserAsync(entity.Id, true, true);
                }

                model.Roles = await _userManager.GetRolesAsync(entity.Id);
                model.AvailableCategories = await _unitOfWork.DeviceCategoryRepository.GetByUserAsync(entity.Id);

                // Administrators see every monitor of the user's company; other users see only the
                // monitors assigned to them.
                bool isAdmin = model.Roles.Contains("Administrator");
                model.AvailableMonitors = isAdmin ?
                    await _unitOfWork.MonitorsRepository.GetByCompanyAsync(entity.CompanyId) :
                    await _unitOfWork.MonitorsRepository.GetByUserAsync(entity.Id, true, true);
            }
            else
            {
                model.AvailableCategories = await _unitOfWork.DeviceCategoryRepository.GetShortModelByUserAsync(entity.Id);
            }
            

            return model;
        }

        /// <summary>
        /// Updates the user monitor relations.
        /// </summary>
        /// <param name="uid">The uid.</param>
        /// <param name="keys">The keys.</param>
        private async Task UpdateUserMonitorRelations(string uid, MonitorKey[] keys)
        {
            // Compares by physical address plus monitor handler. Example: stored (A,1),(A,2) and
            // requested (A,2),(B,1) give add (B,1) and remove (A,1).
            var oldRelations = new List<UserMonitorRelation>(await _unitOfWork.MonitorsRepository.SelectUsersMonitorAssignmentsByUserAsync(uid));

            var relationsToAdd = keys
                .Where(k => oldRelations.Exists(r => r.MachinePhysicalAddress == k.MachinePhysicalAddress && r.MonitorHandler == k.MonitorHandler) == false)
                .Select(physicalAddress => new UserMonitorRelation { UserId = uid, MachinePhysicalAddress = physicalAddress.MachinePhysicalAddress, MonitorHandler = physicalAddress.MonitorHandler })
                .ToList();

            var relationsToRemove = oldRelations.Where(k => !keys.Any(r => r.MachinePhysicalAddress == k.MachinePhysicalAddress && r.MonitorHandler == k.MonitorHandler)).ToList();

            await _unitOfWork.MonitorsRepository.AddUserMonitorRelationsAsync(relationsToAdd);
            await _unitOfWork.MonitorsRepository.RemoveUserMonitorRelationsAsync(relationsToRemove);

            // Every playlist located on a machine that lost an assignment is discarded from the
            // user. In the example that is each playlist on A, even though (A,2) stays assigned.
            IEnumerable<string> affectedMachines = relationsToRemove.Select(x => x.MachinePhysicalAddress).Distinct();
            List<UserPlaylistRelation> potentialPlaylistsRelations = new List<UserPlaylistRelation>();

            foreach (string machine in affectedMachines)
            {
                var relatedPlaylists = await _unitOfWork.PlaylistsRepository.GetPlaylistsByLocationAsync(machine, true);
                potentialPlaylistsRelations.AddRange(relatedPlaylists.Select(pl => new UserPlaylistRelation { UserId = uid, PlaylistId = pl.Id }));
            }

            foreach(UserPlaylistRelation potentialPlaylistRelation in potentialPlaylistsRelations)
            {
                await _playlistService.DiscardPlaylistFromUserAsync(potentialPlaylistRelation);
            }
        }

        /// <summary>
        /// Updates the user machine relations.
        /// </summary>
        /// <param name="uid">The uid.</param>
        /// <param name="physicalAddresses">The machines.</param>
        private async Task UpdateUserMachineRelations(string uid, string[] physicalAddresses)
        {
            // Same diff keyed by physical address alone; here removals are written before
            // additions.
            var oldRelations = new List<UserMachineRelation>(await _unitOfWork.MachinesRepository.SelectUsersMachineAssignmentsByUserAsync(uid));

            var relationsToAdd = physicalAddresses
                .Where(m => oldRelations.Exists(r => r.MachinePhysicalAddress == m) == false)
                .Select(physicalAddress => new UserMachineRelation { UserId = uid, MachinePhysicalAddress = physicalAddress })
                .ToList();

            var relationsToRemove = oldRelations.Where(k => !physicalAddresses.Any(r => r == k.MachinePhysicalAddress)).ToList();

            await _unitOfWork.MachinesRepository.RemoveUserMachineRelationsAsync(relationsToRemove);
            await _unitOfWork.MachinesRepository.AddUserMachineRelationsAsync(relationsToAdd);

            // Playlists on each machine the user lost are discarded from the user, the same way as
            // for monitors.
            IEnumerable<string> affectedMachines = relationsToRemove.Select(x => x.MachinePhysicalAddress).Distinct();
            List<UserPlaylistRelation> potentialPlaylistsRelations = new List<UserPlaylistRelation>();

            foreach (string machine in affectedMachines)
            {
                var relatedPlaylists = await _unitOfWork.PlaylistsRepository.GetPlaylistsByLocationAsync(machine, true);
                potentialPlaylistsRelations.AddRange(relatedPlaylists.Select(pl => new UserPlaylistRelation { UserId = uid, PlaylistId = pl.Id }));
            }

            foreach (UserPlaylistRelation potentialPlaylistRelation in potentialPlaylistsRelations)
            {
                await _playlistService.DiscardPlaylistFromUserAsync(potentialPlaylistRelation);
            }
        }

        /// <summary>
        /// Updates the user shared playlist relations.
        /// </summary>
        /// <param name="uid">The uid.</param>
        /// <param name="keys">The keys.</param>
        private async Task UpdateUserSharedPlaylistRelations(string uid, IEnumerable<int> keys)
        {
            // Example: stored playlist ids {1,2} and requested {2,3} give remove 1 and add 3.
            var oldRelations = new List<UserPlaylistRelation>(await _unitOfWork.PlaylistsRepository.SelectUserPlaylistsRelationsByUserAsync(uid));

            var relationsToRemove = oldRelations.Where(k => !keys.Any(r => r == k.PlaylistId)).ToList();
            await _unitOfWork.PlaylistsRepository.RemoveUserPlaylistRelationsAsync(relationsToRemove.ToArray());

            // A playlist left with no user relation after the removal is flagged as not shared.
            foreach (var rel in relationsToRemove)
            {
                if (!(await _unitOfWork.PlaylistsRepository.SelectUserPlaylistsRelationsByPlaylistAsync(rel.PlaylistId)).Any())
                {
                    var playlist = await _unitOfWork.PlaylistsRepository.GetOneAsync(rel.PlaylistId);
                    playlist.IsShared = false;
                    await _unitOfWork.PlaylistsRepository.UpdateAsync(playlist);
                }
            }

            var relationsToAdd = keys
                .Where(k => oldRelations.Exists(r => r.PlaylistId == k) == false)
                .Select(pid => new UserPlaylistRelation { UserId = uid, PlaylistId = pid })
                .ToList();

            // Each new playlist is flagged shared and saved before its machine check. A playlist
            // tied to a machine the user cannot reach aborts with AccessRestrictedException before
            // any relation is inserted.
            foreach (var rel in relationsToAdd)
            {
                var playlist = await _unitOfWork.PlaylistsRepository.GetOneAsync(rel.PlaylistId);
                playlist.IsShared = true;
                await _unitOfWork.PlaylistsRepository.UpdateAsync(playlist);

                if (playlist.MachinePhysicalAddress != null &&
                    !(await _unitOfWork.MachinesRepository.CheckUserMachineAccessAsync(rel.UserId, playlist.MachinePhysicalAddress)))
                {
                    throw new AccessRestrictedException(ExceptionMessagesWebConstants.UserHasNoPermissionToMachineOfOneOrMoreLocalPlaylists);
                }
            }

            // New relations go in one call, then the user's web session is asked to reload its
            // playlists.
            await _unitOfWork.PlaylistsRepository.AddUserPlaylistRelationsAsync(relationsToAdd.ToArray());

            await _playlistService.RequestWebUserToRefreshPlaylistsAsync(uid);
        }

        /// <summary>
        /// consumerId receives every playlist of each listed creator. Example: stored creators
        /// {P,Q} and requested {Q,R} remove P in one call and add R.
        /// </summary>
        private async Task UpdateUserSharedAllPlaylists(string consumerId, IEnumerable<string> creatorIds)
        {
            //Remove old relations
            var oldCreators = new List<string>(await _unitOfWork.PlaylistsRepository.GetUserIdsWhoseAllPlaylistsAreSharedToUserAsync(consumerId));

            var creatorsToRemove = oldCreators.Where(c => !creatorIds.Any(creatorId => creatorId == c)).ToList();
            await _unitOfWork.PlaylistsRepository.RemoveUserAllPlaylistsSharingsAsync(consumerId, creatorsToRemove);

            //Add new relations
            var creatorsToAdd = creatorIds
                .Where(k => oldCreators.Exists(r => r == k) == false)
                .ToList();

            if (creatorsToAdd != null && creatorsToAdd.Any())
            {
                foreach (var creator in creatorsToAdd)
                {                   
                    await _unitOfWork.PlaylistsRepository.AddUserIdsWhomeAllPlaylistsAreSharedFromUserAsync(creator, consumerId);
                }
            }
        }

        /// <summary>
        /// Updates the user shared monitor tags relations.
        /// </summary>
        /// <param name="uid">The uid.</param>
        /// <param name="keys">The keys.</param>
        private async Task UpdateUserSharedMonitorTagRelations(string uid, IEnumerable<int> keys)
        {
            // Tag sharing follows the playlist pattern: relations removed, orphaned tags unshared,
            // new tags flagged shared, then relations inserted; no machine access is checked.
            var oldRelations = new List<UserMonitorTagRelation>(await _unitOfWork.MonitorTagRepository.SelectUserMonitorTagsRelationsByUserAsync(uid));

            var relationsToRemove = oldRelations.Where(k => !keys.Any(r => r == k.MonitorTagId)).ToList();
            await _unitOfWork.MonitorTagRepository.RemoveUserMonitorTagRelationsAsync(relationsToRemove.ToArray());

            foreach (var rel in relationsToRemove)
            {
                if (!(await _unitOfWork.MonitorTagRepository.SelectUserMonitorTagsRelationsByMonitorTagAsync(rel.MonitorTagId)).Any())
                {
                    var tag = await _unitOfWork.MonitorTagRepository.GetMonitorTagByIdAsync(rel.MonitorTagId);
                    tag.IsShared = false;
                    await _unitOfWork.MonitorTagRepository.UpdateMonitorTagAsync(tag);
                }
            }

            var relationsToAdd = keys
                .Where(k => oldRelations.Exists(r => r.MonitorTagId == k) == false)
                .Select(tagId => new UserMonitorTagRelation { UserId = uid, MonitorTagId = tagId })
                .ToList();


            foreach (var rel in relationsToAdd)
            {
                var tag = await _unitOfWork.MonitorTagRepository.GetMonitorTagByIdAsync(rel.MonitorTagId);
                tag.IsShared = true;
                await _unitOfWork.MonitorTagRepository.UpdateMonitorTagAsync(tag);
            }

            await _unitOfWork.MonitorTagRepository.AddUserMonitorTagRelationsAsync(relationsToAdd.ToArray());

            // The user's web session is then asked to reload its monitor tags.
            await _monitorTagService.RequestWebUserToRefreshMonitorTagsAsync(uid);
        }

        private async Task UpdateUserDeviceCategories(string userId, IEnumerable<int> categoryIds)
        {
            // Remove relations
            var oldRelations = (await _unitOfWork.DeviceCategoryRepository.SelectUserDeviceCategoriesAssignmentsByUserAsync(userId)).ToList();
            // Assignments whose category is no longer listed are removed in one call.
            IEnumerable<UserDeviceCategoryRelation> deletingRelations = oldRelations.Where(k => !categoryIds.Any(r => r == k.CategoryId)).ToList();

            await _unitOfWork.DeviceCategoryRepository.RemoveUserDeviceCategoryRelationsAsync(deletingRelations.ToArray());

            // Add relations
            if (categoryIds != null)
            {
                // Every listed id is sent, including ones already assigned, so no add-diff is
                // computed here and existing assignments are left to
                // ShareDeviceCategoryWithUserAsync.
                foreach (int categoryID in categoryIds)
                {
                    var relation = new UserDeviceCategoryRelation 
                    { 
                        CategoryId = categoryID, 
                        UserId = userId 
                    };

                    await _deviceCategoriesService.ShareDeviceCategoryWithUserAsync(relation,true);
                }
            }
        }

        /// <summary>
        /// Validates the passwords.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="oldPassword">The old password.</param>
        /// <param name="newPassword">The new password.</param>
        private void ValidatePasswords(ApplicationUser user, string oldPassword, string newPassword)
        {
            // The old password is checked only when supplied; the on-behalf path of ChangePassword
            // may leave it out.
            if (oldPassword != null)
            {
                VerifyPassword(user.PasswordHash, oldPassword, ExceptionMessagesWebConstants.WrongCurrentPassword);
            }

            // The reuse rule applies only once the password has expired: an expired account whose
            // new password matches the current hash gets PasswordsShouldNotMatch, while before
            // expiry the same password is accepted.
            if (user.ShouldPasswordExpire)
            {
                if (DateTime.Now > user.LastPasswordUpdateDate.AddDays(ValueConstants.DefaultPasswordExpirationDays)
                    && VerifyPasswordHash(user.PasswordHash, newPassword))
                {
                    throw new ArgumentException(ExceptionMessagesWebConstants.PasswordsShouldNotMatch);
                }
            }
        }

        /// <summary>
        /// Validates the ability to manage account asynchronous.
        /// </summary>
        /// <param name="targetUser">The target user.</param>
        /// <exception cref="AccessRestrictedException">Not allowed to manage own profile by category manager</exception>
        /// <exception cref="AccessRestrictedException"> Not allowed to manage profiles from other creator</exception>
        private async Task ValidateAbilityToManageAccountAsync(ApplicationUser targetUser)
        {
            // if current user is not Administrator
            string currentUserId = _currentUserDataService.UserId.Value;

            // Administrators pass every check; others may not edit themselves and may edit only
            // users whose CreatorUserId is their own id.
            bool currentUserIsAdmin = await _unitOfWork.UserRepository.CheckUserIsAdmin(currentUserId);
            if (currentUserIsAdmin == false)
            {
                // Check he does not modify own profile
                if (targetUser.Id == currentUserId)
                {
                    throw new AccessRestrictedException(ExceptionMessagesWebConstants.CategoryManagerNotAllowedToManageOwnProfile);
                }

                //Check that the target user is created by the current user
                if (targetUser.CreatorUserId != currentUserId)
                {
                    throw new AccessRestrictedException(ExceptionMessagesWebConstants.CategoryManagerNotAllowedToManageProfilesFromOtherCreator);
                }
            }
        }

        /// <summary>
        /// Validates the ability to manage account roles asynchronous.
        /// </summary>
        /// <param name="targetUserRoles">The target user</param>
        /// <exception cref="AccessRestrictedException">Not allowed to set Admin role by category manager</exception>
        private async Task ValidateAbilityToManageAccountRolesAsync(string[] targetUserRoles)
        {
            // if current user is not Administrator
            string currentUserId = _currentUserDataService.UserId.Value;

            bool currentUserIsAdmin = await _unitOfWork.UserRepository.CheckUserIsAdmin(currentUserId);
            // A null role list passes; otherwise a non-admin whose list holds the exact name
            // Administrator is refused.
            if (currentUserIsAdmin == false && targetUserRoles != null)
            {
                // Check the current user tries not to assign Admin role to any user
                if (targetUserRoles.Contains("Administrator"))
                {
                    throw new AccessRestrictedException(ExceptionMessagesWebConstants.CategoryManagerNotAllowedToSetAdminRole);
                }
            }
        }

        private static byte[] ConvertSecretToBytes(string secret, bool secretIsBase32)
        {
            // This service always passes false, so the UTF-8 bytes of the text are used as the
            // key.
            return secretIsBase32
                       ? Base32Encoding.ToBytes(secret)
                       : Encoding.UTF8.GetBytes(secret);
        }


        /// <summary>
        /// Validates the API tokens.
        /// </summary>
        /// <param name="apiTokens">The API tokens.</param>
        /// <param name="showOnlyForCurrentUser">Whether or not API token must have current user's id (for hiding other user's tokens).</param>
        private void ValidateApiTokens(IEnumerable<ApiToken> apiTokens, bool showOnlyForCurrentUser)
        {
            // A null or empty list is a no-op; otherwise the first failing token throws.
            if (apiTokens != null && apiTokens.Any())
            {
                foreach (var apiToken in apiTokens)
                {
                    ValidateApiToken(apiToken, showOnlyForCurrentUser);
                }
            }
        }


        /// <summary>
        /// Hides the API tokens if they are not null or empty.
        /// </summary>
        /// <param name="apiTokens">The API tokens.</param>
        private void HideApiTokens(IEnumerable<ApiToken> apiTokens)
        {
            if (apiTokens != null && apiTokens.Any())
            {
                foreach (var apiToken in apiTokens)
                {
                    HideApiToken(apiToken);
                }
            }
        }


        /// <summary>
        /// Hides the API token value if it is not null.
        /// WARNING: this method hides the API token in the domain model.
        /// </summary>
        /// <param name="apiToken">The API token.</param>
        private void HideApiToken(ApiToken apiToken)
        {
            if (apiToken != null)
            {
                // Overwrites the hash on the object itself, not on a copy, so the caller's
                // instance loses it.
                apiToken.ApiTokenHash = string.Empty;
            }
        }


        /// <summary>
        /// Validates the API token. API token must not be null and
        /// must contain current user's id if showOnlyForCurrentUser is true.
        /// </summary>
        /// <param name="apiToken">The API token.</param>
        /// <param name="showOnlyForCurrentUser">Whether or not API token must have current user's id (for hiding other user's tokens).</param>
        private void ValidateApiToken(ApiToken apiToken, bool showOnlyForCurrentUser)
        {
            // A missing token surfaces as AccessRestrictedException with ApiTokenNotFound; with
            // the flag set, a token owned by anyone but the caller is refused.
            if (apiToken == null)
            {
                throw new AccessRestrictedException(ExceptionMessagesWebConstants.ApiTokenNotFound);
            }

            if (showOnlyForCurrentUser && apiToken.UserId != _currentUserDataService.UserId.Value)
            {
                throw new AccessRestrictedException(ExceptionMessagesWebConstants.NoAccessToApiToken);
            }
        }


        /// <summary>
        /// Validates the user of given id. Id should not be null and should be same as current user's id
        /// if current user have no administration rights.
        /// </summary>
        /// <param name="userId">The user id.</param>
        private async Task ValidateUser(string userId)
        {
            // A null id is forbidden; acting for another user needs the caller to be an
            // administrator.
            if (userId == null)
            {
                throw new AccessForbiddenException(ExceptionMessagesWebConstants.NotSpecifiedUser);
            }

            if (userId != _currentUserDataService.UserId.Value)
            {
                var actionPerformerIsAdmin = await _unitOfWork.UserRepository
                    .CheckUserIsAdmin(_currentUserDataService.UserId.Value);
                if (actionPerformerIsAdmin == false)
                {
                    throw new AccessForbiddenException(ExceptionMessagesWebConstants.NoPermissionAccessThisMachine);
                }
            }
        }

        /// <summary>
        /// Builds the User API Token display view model.
        /// </summary>
        /// <param name="apiTokenId">Id of the API Token entity.</param>
        /// <returns></returns>
        /// <exception cref="Exception">BuildDisplayUserApiTokenViewModel - API token not found</exception>
        private async Task<UserApiTokenViewModel> BuildDisplayUserApiTokenViewModel(int apiTokenId)
        {
            ApiToken entity = await _unitOfWork.UserRepository.GetUserApiTokenByIdAsync(apiTokenId);

            ValidateApiToken(entity, false);

            return new UserApiTokenViewModel
            {
                Id = entity.Id,
                UserId = entity.UserId,
                Name = entity.Name,
                DateCreated = entity.DateCreated
            };
        }

        /// <summary>
        /// Generates web base link.
        /// </summary>
        /// <returns></returns>
        private string WebBaseLink(Uri referrer)
        {
            // Appends "#/" to the referrer's absolute URI, so the Account/... path the mail
            // builders add lands in the fragment; a null referrer throws here.
            return referrer.AbsoluteUri + "#/";
        }

        /// <summary>
        /// Forces every desktop machine of given user to relogin and reassigns the user's Android machines to another administrator.
        /// </summary>
        private async Task UpdateUserMachinesOwnership(string userId)
        {
            // Called on disable and on delete; only active machines are handled.
            var activeAccountUserMachines = await _machineService.GetActiveMachinesByUserAsync(userId);
            if (activeAccountUserMachines != null && activeAccountUserMachines.Any())
            {
                foreach (var machine in activeAccountUserMachines)
                {
                    if (machine.IsAndroid == false)
                    {
                        // A desktop is told to relogin and keeps its owner.
                        _gatewayHubContext.Clients.Group(machine.PhysicalAddress).ReloginDesktop("Your account was disabled");
                    }
                    else
                    {
                        // Assign the first other admin of the current user's company
                        bool isAdminUser(string id) => id != userId;
                        // With no other administrator, FirstOrDefault gives null and that null is
                        // passed as the machine's new user.
                        string firstAdminOfTheMachineCompany = (await _unitOfWork.UserRepository.GetUsersByRoleAsync(
                            Convert.ToInt32(UserRole.Administrator), _currentUserDataService.CompanyId.Value, true)
                            ).FirstOrDefault(isAdminUser);

                        await _unitOfWork.MachinesRepository.UpdateUserAsync(machine.PhysicalAddress, firstAdminOfTheMachineCompany);

                        // The Android agent is asked to refresh its token so it picks up the new
                        // owner.
                        await UpdateAgentToken(machine.PhysicalAddress);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the user personal data view models filtered by email asynchronous. Get user, which created by current user asynchronous.
        /// </summary>
        /// <param name="emailFilter">The email filter.</param>
        /// <returns></returns>
        private async Task<List<ApplicationUser>> GetUsersRelatedToCurrentUserCategories(string emailFilter)
        {
            var users = new List<ApplicationUser>();

            string userId = _currentUserDataService.UserId.Value;
            // One Users query per related id. The email filter is a prefix match, the caller is
            // excluded, and the result is sorted by email descending.
            var relatedUserIds = await _unitOfWork.DeviceCategoryRepository.SelectUserIdsRelatedToUserCategoryByUserIdAsync(userId);
            if (relatedUserIds != null && relatedUserIds.Any())
            {
                foreach (var relatedUserId in relatedUserIds)
                {
                    ApplicationUser relatedUser = string.IsNullOrEmpty(emailFilter) ?
                        _userManager.Users.Where(x => x.IsActive && x.Id == relatedUserId && x.Id != userId).FirstOrDefault() :
                        _userManager.Users.Where(x => x.Email.StartsWith(emailFilter) && x.IsActive && x.Id == relatedUserId && x.Id != userId).FirstOrDefault();
                    if (relatedUser != null)
                    {
                        users.Add(relatedUser);
                    }
                }

                users = users.OrderByDescending(x => x.Email).ToList();
            }

            return users;
        }

        private List<ApplicationUser> GetUsersExceptCurrentUser(string emailFilter)
        {
            // Same filtering as the category path but over all active users, with the caller
            // excluded and results sorted by email descending.
            return string.IsNullOrEmpty(emailFilter) ?
                            _userManager.Users
                                .Where(x => x.IsActive && x.Id != _currentUserDataService.UserId.Value)
                                .OrderByDescending(x => x.Email)
                                .ToList()
                            :
                            _userManager.Users
                                    .Where(x => x.Email.StartsWith(emailFilter)
                                    && x.IsActive && x.Id != _currentUserDataService.UserId.Value)
                                    .OrderByDescending(x => x.Email)
                                    .ToList();
        }

        private async Task DeleteUserPlaylistsFilesAsync(string userId)
        {
            // The repository deletes the file rows and returns their titles; the files live under
            // Web.Server\Files below the application path.
            var playlistFilesTitles = await _unitOfWork.FilesRepository.DeleteFilesAndSelectTitlesByUserAsync(userId);
            string projectPath = ProjectDirectoryHelper.GetApplicationPath();
            foreach (var fileTitle in playlistFilesTitles)
            {
                // Each file has its own try, so one failure is logged and the loop goes on with
                // the rest.
                try
                {
                    string filePath = projectPath + @"\Web.Server\Files\" + fileTitle;
                    bool isVideoFile = IsVideoFile(Path.GetExtension(filePath));
                    if (isVideoFile)
                    {
                        //video poster
                        string previewFilePath = Path.GetDirectoryName(filePath) + '\\'
                            + Path.GetFileNameWithoutExtension(filePath) + "_preview.jpg";
                        if (File.Exists(previewFilePath))
                        {
                            File.Delete(previewFilePath);
                        }
                    }
                    if (File.Exists(filePath))
                    {
                        File.Delete(filePath);
                    }
                }
                catch
                {
                    _log.Error($"Error during {nameof(DeleteAccountAsync)}");
                }
            }
        }

        private bool IsVideoFile(string fileExtension)
        {
            string[] videoFileExtensions = new string[]
            {
                ".mp4",
                ".avi",
                ".mov",
                ".wmv",
                ".flv",
                ".mkv",
                ".webm",
                ".mpeg",
                ".mpg"
            };
            // Extensions are compared case-sensitively with the leading dot, so ".MP4" is not
            // matched.
            return videoFileExtensions.Contains(fileExtension);
        }
        #endregion
    }
}
