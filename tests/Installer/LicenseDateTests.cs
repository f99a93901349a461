using System;
using Microsoft.Win32;
using Xunit;
using Zenlelin.Common.Domain.Constants.Licensing;
using Zenlelin.Common.Domain.Enums.Licensing;
using Zenlelin.Common.Encryption;
using Zenlelin.Common.Licensing;
using Zenlelin.Common.Registry;

namespace Backend.Tests.Installer
{
    /// <summary>
    /// The support-date bookkeeping the installer's licence actions hand to Zenlelin.Common, on a scratch
    /// registry key of the test's own (never the product's licence key).
    /// </summary>
    public class LicenseDateTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own key, removed in
        /// Dispose.
        /// </summary>
        private readonly string _scratchKeyName = @"Software\Backend.Tests\" + Guid.NewGuid();

        private static string Support => LicensingConstants.SupportExpirationDateKeyValue;

        private static string Previous => LicensingConstants.PreviousSupportExpirationDateKeyValue;

        [Fact]
        public void FreshMachineHasNoSupportDateToRollBack()
        {
            // Holds only on a machine without a server licence.
            Assert.False(LicenseManager.IsLicensed(SoftwareTypes.Server));
            Assert.Null(LicenseRegistryManager.GetLicenseExpirationDate(SoftwareTypes.Server, LicenseExpirationTypes.SupportExpirationDate));
        }

        [Fact]
        public void UpdateGrantsSupportDaysAndRollbackRestoresTheEarlierDate()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(_scratchKeyName))
            {
                // Dates are stored encrypted, so Previous is compared below as the same stored
                // ciphertext.
                var earlier = Encrypt(DateTime.Today.AddDays(-3).ToString());
                key.SetValue(Support, earlier);

                // The update keeps the current value in Previous unchanged and writes today plus
                // UpdatedVersionLicenseExpirationDays into Support.
                LicenseManager.SetUpdatedActivationPeriod(key, true);

                Assert.Equal(earlier, key.GetValue(Previous));
                var granted = DateTime.Parse(EncDec.Decrypt((string)key.GetValue(Support), true, LicensingConstants.EncDecRenmeMexSecretKey));
                Assert.Equal(DateTime.Today.AddDays(LicensingConstants.UpdatedVersionLicenseExpirationDays), granted.Date);

                // Rolling back with the granted date puts the earlier value back into Support.
                LicenseManager.RollbackSupportExpirationPeriod(key, granted.ToString());

                Assert.Equal(earlier, key.GetValue(Support));
            }
        }

        [Fact]
        public void RollbackWithoutARecordOrASupportDateChangesNothing()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(_scratchKeyName))
            {
                // A Previous value alone must not create a Support value.
                key.SetValue(Previous, "previous");
                LicenseManager.RollbackSupportExpirationPeriod(key, "record");
                Assert.Null(key.GetValue(Support));

                key.SetValue(Support, "current");
                // A null record leaves both values as they are.
                LicenseManager.RollbackSupportExpirationPeriod(key, null);
                Assert.Equal("current", key.GetValue(Support));
                Assert.Equal("previous", key.GetValue(Previous));
            }
        }

        public void Dispose()
        {
            // false keeps Dispose from throwing when a test never created the key.
            Registry.CurrentUser.DeleteSubKeyTree(_scratchKeyName, false);
        }

        private static string Encrypt(string text) => EncDec.Encrypt(text, true, LicensingConstants.EncDecRenmeMexSecretKey);
    }
}
