using System;
using Xunit;
using Zenlelin.Common.Domain.Constants.Licensing;
using Zenlelin.Common.Domain.Enums.Licensing;
using Zenlelin.Common.Licensing;

namespace Backend.Tests.Common
{
    public class LicensingTests
    {
        [Fact]
        public void FreshMachineIsUnlicensedWithNoEvaluationDays()
        {
            // With no licence stored, evaluation days read as null rather than zero.
            Assert.False(LicenseManager.IsLicensed(SoftwareTypes.Server));
            Assert.Null(LicenseManager.GetEvaluationDaysLeft(SoftwareTypes.Server, LicensingConstants.EncDecRenmeMexSecretKey));
        }

        [Fact]
        public void DailyEvaluationValidationRaisesRestrictionsWithoutEvaluationDays()
        {
            var raised = 0;
            // Both callbacks bump one counter, so 2 means each fired once.
            LicenseManager.DailyEvaluationValidation(SoftwareTypes.Server, () => raised++, () => raised++);
            Assert.Equal(2, raised);
        }

        [Fact]
        public void LicenseMustMatchTheServerMajorVersion()
        {
            // Only the major version is compared: 18.2 against 18.0.1 passes. A different major
            // version, an empty licence version or a null server version each throw.
            LicenseManager.ValidateLicenseAndRENMEMEXVersions("18.2", "18.0.1");
            Assert.Throws<Exception>(() => LicenseManager.ValidateLicenseAndRENMEMEXVersions("17.2", "18.0.1"));
            Assert.Throws<Exception>(() => LicenseManager.ValidateLicenseAndRENMEMEXVersions("", "18.0.1"));
            Assert.Throws<Exception>(() => LicenseManager.ValidateLicenseAndRENMEMEXVersions("18.2", null));
        }
    }
}
