/*
 * Sets out licensing. It reads status and info, applies the evaluation restriction, activates by
 * key (async) or by file (sync), builds a license request as XML, and lists allowed features as
 * strings.
 */
using Zenlelin.Domain.Core.ViewModels.LicenseViewModels;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Zenlelin.Services.Interfaces
{
    public interface ILicenseService
    {
        /// <summary>
        /// dateFromWeb defaults to true.
        /// </summary>
        Task<LicenseStatusViewModel> GetLicenseStatusAsync(bool dateFromWeb = true);
        Task EvaluationRestrictionAsync();
        Task<bool> ActivateLicenseByKeyAsync(string licenseKey);
        /// <summary>
        /// Takes no path, so the license file is not chosen by the caller; success comes back as a
        /// bool.
        /// </summary>
        bool ActivateLicenseByFile();
        XElement GenerateLicenseRequest(CreateLicenseRequestViewModel requestModel);
        LicenseInfoViewModel GetLicenseInfo();
        List<string> GetAllowedFeatures();
    }
}
