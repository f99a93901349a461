/*
 * Bundles license state: evaluation and support day counts, the licensed flag, allowed features,
 * and the upgrade and password-expiry flags, all set through one constructor.
 */
namespace Zenlelin.Domain.Core.ViewModels.LicenseViewModels
{
    using System.Collections.Generic;

    public class LicenseStatusViewModel
    {        
        public bool Status { get; set; }

        public int EvaluationDaysLeft{ get; set; }

        public bool IsLicensed { get; set; }

        public IEnumerable<string> AllowedFeatures { get; set; }

        public int LicenseSupportDaysLeft { get; set; }

        public int PreviousLicenseSupportDaysLeft { get; set; }

        public bool IsVersionUpgrade { get; set; }

        public bool IsPasswordExpired { get; set; }

        /// <summary>
        /// This is the only constructor, so no parameterless form exists. Parameter order differs
        /// from property order: isVersionUpgrade comes before previousLicenseSupportDaysLeft. So
        /// the trailing positional arguments (30, true, 5, false) set LicenseSupportDaysLeft to 30,
        /// IsVersionUpgrade to true, PreviousLicenseSupportDaysLeft to 5 and IsPasswordExpired to
        /// false.
        /// </summary>
        public LicenseStatusViewModel(bool status, int evaluationDaysLeft, bool isLicensed, IEnumerable<string> allowedFeatures,
            int licenseSupportDaysLeft, bool isVersionUpgrade, int previousLicenseSupportDaysLeft, bool isPasswordExpired)
        {
            this.Status = status;
            this.EvaluationDaysLeft = evaluationDaysLeft;
            this.IsLicensed = isLicensed;
            // The caller's sequence is stored by reference, not copied.
            this.AllowedFeatures = allowedFeatures;
            this.LicenseSupportDaysLeft = licenseSupportDaysLeft;
            this.PreviousLicenseSupportDaysLeft = previousLicenseSupportDaysLeft;
            this.IsVersionUpgrade = isVersionUpgrade;
            this.IsPasswordExpired = isPasswordExpired;
        }
    }
}
