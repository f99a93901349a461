/*
 * Enforces machine and licensing preconditions by throwing when a check fails, so callers run a
 * check first and continue only if it returns. Feature checks read the allowed-features list from
 * the license registry and compare each entry, lowercased, with a feature key. The wall, obs and
 * link checks also accept an active evaluation period. Wall status comes from the injected license
 * service, while obs and link query the license manager directly for the server software type.
 */
using Zenlelin.Common.Domain.Constants.Licensing;
using Zenlelin.Common.Domain.Enums.Licensing;
using Zenlelin.Common.Licensing;
using Zenlelin.Common.Registry;
using Zenlelin.Domain.Core.Constants.Web;
using Zenlelin.Services.Constants;
using Zenlelin.Services.Interfaces;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Zenlelin.Services.Business
{
    public class ValidationService : IValidationService
    {
        private readonly IMonitorCache _monitorCache;
        private readonly ILicenseService _licenseService;

        public ValidationService(IMonitorCache monitorCache, ILicenseService licenseService)
        {
            _monitorCache = monitorCache;
            _licenseService = licenseService;
        }

        /// <summary>
        /// Validate if machine is activ
        /// </summary>
        /// <param name="physicalAddress">Machine physicalAddress</param>
        public void ValidateMachineIsActive(string physicalAddress)
        {
            // The monitor cache decides whether the machine is active; an inactive machine raises
            // InvalidOperationException, while the feature checks throw a plain Exception.
            var isMachineActive = this._monitorCache.IsMachineActive(physicalAddress);

            if (!isMachineActive)
            {
                throw new InvalidOperationException(ExceptionMessages.MachineIsNotActive);
            }
        }

        public void ValidateIsPDFAssignerFeatureAllowed()
        {
            var allowedFeatures = LicenseRegistryManager.GetAllowedFeaturesRegistryRecord();
            // Only registry entries are lowercased, so the key constant is compared as is; a null
            // or empty list is rejected without any search.
            if (allowedFeatures == null || !allowedFeatures.Any() || !allowedFeatures.Select(x => x.ToLower()).Contains(WebConstants.PDFFeatureKey))
            {
                throw new Exception(ExceptionMessagesWebConstants.FeatureNotAllowed);
            }
        }

        public async Task ValidateIsWallFeatureAllowed(bool dateFromWeb = true)
        {
            var allowedFeatures = LicenseRegistryManager.GetAllowedFeaturesRegistryRecord();
            var doesWallRecordAbsent = allowedFeatures == null || !allowedFeatures.Any() || !allowedFeatures.Select(x => x.ToLower()).Contains(WebConstants.WallFeatureKey);
            // dateFromWeb is passed straight to the license service, and the status is fetched
            // even when the registry already lists the feature.
            var licenseStatus = await _licenseService.GetLicenseStatusAsync(dateFromWeb);
            // Evaluation counts only when unlicensed with days remaining: with no wall entry, 5
            // days left passes and 0 days left throws.
            var isIEvaluationModeStarted = (!licenseStatus.IsLicensed && licenseStatus.EvaluationDaysLeft > 0);
            if (doesWallRecordAbsent && !isIEvaluationModeStarted)
            {
                throw new Exception(ExceptionMessagesWebConstants.FeatureNotAllowed);
            }
        }

        public async Task ValidateIsObsFeatureAllowed()
        {
            var allowedFeatures = LicenseRegistryManager.GetAllowedFeaturesRegistryRecord();
            var doesObsRecordAbsent = allowedFeatures == null || !allowedFeatures.Any() || !allowedFeatures.Select(x => x.ToLower()).Contains(WebConstants.ObsFeatureKey);
            // GetValueOrDefault turns a missing day count into 0, which means no evaluation.
            var isIEvaluationModeStarted = (!LicenseManager.IsLicensed(SoftwareTypes.Server) && LicenseManager.GetEvaluationDaysLeft(SoftwareTypes.Server, LicensingConstants.EncDecRenmeMexSecretKey, false).GetValueOrDefault() > 0);
            if (doesObsRecordAbsent && !isIEvaluationModeStarted)
            {
                throw new Exception(ExceptionMessagesWebConstants.FeatureNotAllowed);
            }
        }

        public async Task ValidateIsLinkFeatureAllowed()
        {
            var allowedFeatures = LicenseRegistryManager.GetAllowedFeaturesRegistryRecord();
            // A wall entry grants link access as well as a link entry.
            var doesFeatureRecordPresent = allowedFeatures != null && allowedFeatures.Any() && (allowedFeatures.Select(x => x.ToLower()).Contains(WebConstants.LinkFeatureKey) || allowedFeatures.Select(x => x.ToLower()).Contains(WebConstants.WallFeatureKey));

            if (!doesFeatureRecordPresent)
            {
                // Evaluation status is looked up only when neither entry is present.
                var isIEvaluationModeStarted = (!LicenseManager.IsLicensed(SoftwareTypes.Server) && LicenseManager.GetEvaluationDaysLeft(SoftwareTypes.Server, LicensingConstants.EncDecRenmeMexSecretKey, false).GetValueOrDefault() > 0);
                if (!isIEvaluationModeStarted)
                {
                    throw new Exception(ExceptionMessagesWebConstants.FeatureNotAllowed);
                }
            }
        }
    }
}
