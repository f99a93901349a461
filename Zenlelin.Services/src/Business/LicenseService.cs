/*
 * Works out the server's license status and activates a license either by key through the online
 * license API or from an uploaded license file, then pushes SignalR events to the "Web" and
 * "Desktop" hub groups. License state lives in the static LicenseManager, LicenseRegistryManager
 * and LicenseAPIManager helpers, and this class adds no shared state of its own beyond the
 * injected services. Key activation checks the license in a fixed order and throws an Exception
 * carrying an error message at the first failure. It only activates remotely, registers the MAC
 * and writes registry data after every check has passed.
 */
using Zenlelin.Common.Domain.Models.Licensing;
using Zenlelin.Services.Constants;
using Zenlelin.Services.Interfaces;
using Microsoft.AspNet.SignalR;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Xml.Linq;
using Zenlelin.Common.Domain.Constants.Licensing;
using Zenlelin.Common.Domain.Constants;
using Zenlelin.Common.Domain.Enums.Licensing;
using Zenlelin.Common.Licensing;
using Zenlelin.Common.Registry;
using Zenlelin.Common.Domain.Models;
using Zenlelin.Domain.Core.Constants.Web;
using Zenlelin.Domain.Core.ViewModels.LicenseViewModels;
using AutoMapper;
using Zenlelin.Domain.Core.ViewModels.MachineViewModels;

namespace Zenlelin.Services.Business
{
    public class LicenseService : ILicenseService
    {
        private readonly IClientService _clientService;
        private readonly IAccountService _accountService;
        private readonly ICurrentUserDataService _currentUserDataService;
        /// <summary>
        /// Hub context used to broadcast events to the "Web" and "Desktop" client groups.
        /// </summary>
        private readonly IHubContext _gatewayHubContext;
        private readonly IMapper _mapper;

        public LicenseService(IClientService clientService, IAccountService accountService,
            ICurrentUserDataService currentUserDataService, IHubContext gatewayHubContext, IMapper mapper)
        {
            _clientService = clientService;
            _accountService = accountService;
            _currentUserDataService = currentUserDataService;
            _gatewayHubContext = gatewayHubContext;
            _mapper = mapper;
        }

        /// <summary>
        /// Checks if PC has license.It can be evaluation key or subscription license.
        ///Checks if license version is higher then RENMEMEX application version.
        /// </summary>
        /// <returns></returns>
        public async Task<LicenseStatusViewModel> GetLicenseStatusAsync(bool dateFromWeb = true)
        {
            try
            {
                // isValid starts true and every check below can only set it to false, never back
                // to true; the day counters stay 0 when there is no license or no support date.
                var licenseSupportDaysLeft = 0;
                var previousLicenseSupportDaysLeft = 0;
                bool isVersionUpgrade = false;
                bool isValid = true;
                bool isPasswordExpired = false;

                // The version, support and fake-license checks run only when the server is
                // licensed.
                var isLicensed = LicenseManager.IsLicensed(SoftwareTypes.Server);

                if (isLicensed)
                {               
                    // A license issued for a newer version than the running application is
                    // invalid.
                    if (LicenseManager.IsAppVersionLessThenLicenseVersion(SoftwareTypes.Server))
                    {
                        isValid = false;
                    }

                    DateTime? licenseSupportExpirationDate = LicenseRegistryManager.GetLicenseExpirationDate(SoftwareTypes.Server, LicenseExpirationTypes.SupportExpirationDate);
                    // A developer user never counts as a version upgrade, so the support-expiry
                    // rule below and the skip of the ExpirationDate check do not apply to them.
                    isVersionUpgrade = LicenseManager.IsLicenseVersionLessThenAppVersion(SoftwareTypes.Server) && !LicenseRegistryManager.IsUserDeveloper(SoftwareTypes.Server);
                    if (licenseSupportExpirationDate != null)
                    {
                        // Only dates are compared, so support ending tomorrow gives 1, today gives
                        // 0 and yesterday gives -1; negative values are kept and returned.
                        licenseSupportDaysLeft = (int)(licenseSupportExpirationDate.Value.Date - DateTime.Today.Date).TotalDays;

                        DateTime? previousLicenseSupportExpDate = LicenseRegistryManager.GetLicenseExpirationDate(SoftwareTypes.Server, LicenseExpirationTypes.PreviousSupportExpirationDate);
                        if (previousLicenseSupportExpDate != null)
                        {
                            previousLicenseSupportDaysLeft = (int)(previousLicenseSupportExpDate.Value.Date - DateTime.Today.Date).TotalDays;
                        }

                        // Lapsed support only invalidates the license when the application is
                        // newer than the licensed version; a same-version install stays valid
                        // after support ends.
                        if (licenseSupportDaysLeft <= 0 && isVersionUpgrade)
                        {
                            isValid = false;
                        }
                    }

                    // The support date may be null here, and it is passed through unchanged.
                    bool isFake = LicenseRegistryManager.IsFakeLicense(licenseSupportExpirationDate, isVersionUpgrade);

                    if (isFake)
                    {
                        isValid = false;
                    }
                }

                var isForceLicense = LicenseRegistryManager.GetExpirationDateRegistryRecord();
                int? daysLeft = LicenseManager.GetEvaluationDaysLeft(SoftwareTypes.Server, LicensingConstants.EncDecRenmeMexSecretKey, dateFromWeb);
                // isForce is true exactly when the expiration-date record is null.
                bool isForce = isForceLicense == null ? true : false;
                // With the record present and no version upgrade, an ExpirationDate of today or
                // earlier makes the license invalid.
                if (!isVersionUpgrade && isForceLicense != null)
                {
                    DateTime? EXpiresAT = LicenseRegistryManager.GetLicenseExpirationDate(SoftwareTypes.Server, LicenseExpirationTypes.ExpirationDate);

                    if (EXpiresAT != null && EXpiresAT.Value.Date <= DateTime.Today.Date)
                    {
                        isValid = false;
                    }
                }

                // An unlicensed server stays valid while evaluation days are reported or while the
                // expiration-date record exists; for example, unlicensed with daysLeft 5 is still
                // valid.
                if (!isLicensed && daysLeft == null && isForce)
                {
                    isValid = false;
                }

                var allowedFeatures = LicenseRegistryManager.GetAllowedFeaturesRegistryRecord();
               
                // Any failure in the password check, including an InvalidOperationException from a
                // null UserId, is swallowed and leaves isPasswordExpired false.
                try
                {
                    isPasswordExpired = await _accountService.IsPasswordExpired(_currentUserDataService.UserId.Value);
                }
                catch
                {
                }

                // A null daysLeft is returned as 0.
                return new LicenseStatusViewModel(isValid, daysLeft.GetValueOrDefault(), isLicensed, allowedFeatures, licenseSupportDaysLeft, isVersionUpgrade, previousLicenseSupportDaysLeft, isPasswordExpired);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public async Task EvaluationRestrictionAsync()
        {

            // Disconnects every known machine by physical address first, then tells web clients
            // about the restriction.
            var machines = await _clientService.GetAllMachineDataAsync();
            var components = machines.Select(machine => machine.PhysicalAddress).ToList();
            await _clientService.DisconnectAsync(components);

            await _gatewayHubContext.Clients.Group("Web").TriggerEvaluationRestriction();
        }

        public async Task<bool> ActivateLicenseByKeyAsync(string licenseKey)
        {
            try
            {
                // None of the remote activation or registry writes happen until all the checks
                // below pass.
                var license = await LicenseAPIManager.GetLicenseByKeyAsync(licenseKey);

                //Throw exception in case license key not found on a server
                if (license == null)
                {
                    throw new Exception(ErrorMessages.LicenseKeyNotFoud);
                }

                //Throw exception if license key status is NOT_ACTIVE
                if (license.Status != null && license.Status == (int) LicenseStatuses.Inactive)
                {
                    throw new Exception(ErrorMessages.LicenseKeyNotActive);
                }

                string currentMachineMACAddress = LicenseAPIManager.GetMachineMACAddress();
                var MACResponse = await LicenseAPIManager.GetMACsByLicenseIdAsync(license.Id);

                var MACsOnServer = MACResponse.Data;

                // Runs with the server's MAC list and its maximum count before the activation
                // limit and expiry checks.
                await LicenseAPIManager.ValidateMACAddresses(currentMachineMACAddress, MACsOnServer, license, MACResponse.MaxMACsCount);

                //Throw exception if license activation limit has been reaced
                if (license.TimesActivatedMax != null && license.TimesActivated >= license.TimesActivatedMax)
                {
                    throw new Exception(ErrorMessages.LicenseKeyActivationLimitReached);
                }

                if (!String.IsNullOrEmpty(license.ExpiresAt))
                {
                    //Throw exception if license is expired
                    if (DateTime.Parse(license.ExpiresAt).Date <= DateTime.Today)
                    {
                        throw new Exception(ErrorMessages.LicenseHasExpired);
                    }
                }

                LicenseManager.IsLicenseValidForActivation(license);

                // The version is the text after the last 'v' in the product name, so "Server v2.1"
                // gives "2.1"; a name without a 'v' is used whole.
                var version = MACResponse.ProductName.Split('v').LastOrDefault();
                string serverVersion = LicenseRegistryManager.GetServerVersion(false);
                LicenseManager.ValidateLicenseAndRENMEMEXVersions(version, serverVersion);

                //Throw exception if not success
                await LicenseAPIManager.ActivateLicenseAsync(licenseKey);

                // Runs after remote activation, so a false result still leaves the license
                // activated and the registry written below; only the Desktop event and the return
                // value depend on it.
                var macAddedSuccess = await LicenseAPIManager.AddMACToLicenseAsync(licenseKey, currentMachineMACAddress, license.Id);

                // A license without a support expiration date is stored as Evaluation, and any
                // other as Yearly.
                var licenseType = license.SupportExpiresAt == null
                    ? Common.Domain.Enums.Licensing.LicenseTypes.Evaluation
                    : Common.Domain.Enums.Licensing.LicenseTypes.Yearly;

                LicenseRegistryManager.SetLicense(licenseKey, SoftwareTypes.Server, licenseType, license.SupportExpiresAt);

                //Server returns ids as strings
                int.TryParse(license.UserId, out int userId);
                // Ids that fail to parse become 0 and do not throw.
                int.TryParse(license.OrderId, out int orderId);

                //Model for registry persist
                var licenseInfoModel = LicenseManager.GetCustomerProperties(userId, orderId, license.ExpiresAt, license.SupportExpiresAt, SoftwareTypes.Server);
                // Null limits from the MAC response are stored as 0.
                licenseInfoModel.NumberOfMonitors = MACResponse.MaxDisplaysCount ?? 0;
                licenseInfoModel.NumberOfMigrations = MACResponse.MaxMigrationsCount ?? 0;
                licenseInfoModel.ProductName = MACResponse.ProductName;
                licenseInfoModel.AllowedFeatures = MACResponse.AllowedFeatures;
                LicenseRegistryManager.SetLicenseInfoToRegistry(licenseInfoModel, SoftwareTypes.Server);
                if (macAddedSuccess)
                {
                    _gatewayHubContext.Clients.Group("Desktop").LicenseActivated();
                }

                return macAddedSuccess;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Reads the upload from HttpContext.Current, so it must run on a request thread. More than
        /// one file throws, and with no file an empty path is passed to LicenseManager.Activate.
        /// </summary>
        public bool ActivateLicenseByFile()
        {
            string fileName = String.Empty;

            var httpContext = HttpContext.Current;

            HttpRequest request = httpContext.Request;

            if (request.Files.Count > 1)
            {
                throw new Exception(ExceptionMessagesWebConstants.AttachedSeveralActivationLicenseFile);
            }

            if (request.Files.Count > 0)
            {
                foreach (string file in request.Files)
                {
                    HttpPostedFile postedFile = request.Files[file];
                    string directory = LicenseManager.GetLicenseDirectory();

                    // The extension check is case-sensitive, while the saved name is lowercased
                    // afterwards.
                    if (!postedFile.FileName.EndsWith(StringConstants.LicFileExtension) &&
                        !postedFile.FileName.EndsWith(StringConstants.OlicFileExtension))
                    {
                        throw new Exception(ExceptionMessagesWebConstants.InvalidActivationLicenseFileExtension);
                    }

                    // GetFileName drops any client-side path, so the file is saved inside the
                    // license directory.
                    fileName = System.IO.Path.Combine(directory, System.IO.Path.GetFileName(postedFile.FileName).ToLower());
                    postedFile.SaveAs(fileName);
                }
            }

            var success = LicenseManager.Activate(fileName, SoftwareTypes.Server);

            // Desktop clients are told only when activation from the saved file succeeds.
            if (success)
            {
                _gatewayHubContext.Clients.Group("Desktop").LicenseActivated();
            }

            return success;
        }

        public XElement GenerateLicenseRequest(CreateLicenseRequestViewModel requestViewModel)
        {
            // Maps the view model to a LicenseRequest before LicenseManager builds the XML.
            var request = _mapper.Map<LicenseRequest>(requestViewModel);
            return LicenseManager.GenerateLicenseRequest(request);
        }

        public LicenseInfoViewModel GetLicenseInfo()
        {
            // Reads the customer properties that key activation stores through
            // SetLicenseInfoToRegistry.
            var licenseInfo = LicenseRegistryManager.GetLicenseInfoData(SoftwareTypes.Server);
            return _mapper.Map<LicenseInfoViewModel>(licenseInfo);
        }

        public List<string> GetAllowedFeatures()
        {
            // Returns a new list built from the stored allowed-features record.
            var allowedFetures = LicenseRegistryManager.GetAllowedFeaturesRegistryRecord().ToList();
            return allowedFetures;
        }
    }
}
