/*
 * Installer custom actions that adjust the server product's licensing data in the local machine
 * registry, under the SOFTWARE subkey whose name ends with the Server enum name. Each public
 * action wraps its work in a try/catch and returns session.LogAndSetErrorMessage's result when an
 * exception escapes. The private version-copy helper swallows and logs its own errors instead. The
 * install and update actions run the same two helpers in the same order: first the
 * activation-period update for licensed servers, then copying the current version into the
 * previous-version value. The other actions set the trial start date, rewrite the previous-version
 * value when the stored version is major version 1, and roll back the support expiration date.
 */
using Zenlelin.Common;
using Zenlelin.Common.Domain.Constants.Licensing;
using Zenlelin.Common.Domain.Enums.Licensing;
using Zenlelin.Common.Encryption;
using Zenlelin.Common.Licensing;
using Zenlelin.Common.Registry;
using Microsoft.Deployment.WindowsInstaller;
using Zenlelin.Domain.Core.Constants.Common;
using BRINENIA.CustomAction.Extensions;
using Microsoft.Win32;
using System;
using System.Linq;

namespace BRINENIA.CustomAction.CustomActions
{
    public class LicenseCustomActions
    {
        [CustomAction]
        public static ActionResult SetTrialPeriodStartDate(Session session)
        {
            try
            {
                // Delegates entirely to LicenseManager.SetCurrentDate for the Server product, so
                // any exception it throws fails the action.
                LicenseManager.SetCurrentDate(SoftwareTypes.Server);
            }
            catch (Exception ex)
            {
                return session.LogAndSetErrorMessage(ex);
            }

            return ActionResult.Success;
        }
        [CustomAction]
        public static ActionResult SetUpdateTrialPeriodOnInstall(Session session)
        {
            try
            {
                // The version copy runs after the activation-period update, and it catches and
                // logs its own exceptions, so only a failure in the first helper makes this action
                // fail.
                SetUpdatedLicenseVersionTrialPeriod();
                SetEncriptedPreviousRenmeMexVersion(session);
            }
            catch (Exception ex)
            {
                return session.LogAndSetErrorMessage(ex);
            }
            return ActionResult.Success;
        }
        [CustomAction]
        public static ActionResult SetUpdateTrialPeriodOnUpdate(Session session)
        {
            try
            {
                // This differs from the install action only in passing isVersionUpdate as true,
                // which reaches LicenseManager.SetUpdatedActivationPeriod unchanged.
                SetUpdatedLicenseVersionTrialPeriod(isVersionUpdate: true);
                SetEncriptedPreviousRenmeMexVersion(session);
            }
            catch (Exception ex)
            {
                return session.LogAndSetErrorMessage(ex);
            }
            return ActionResult.Success;
        }

        [CustomAction]
        public static ActionResult FixPreviousServerVersionOnUpdate(Session session)
        {
            try
            {
                // CreateSubKey opens the key writable and creates it if it is absent; a newly
                // created key has no version value, so nothing is written.
                using (var key = Registry.LocalMachine.CreateSubKey($@"SOFTWARE\\RenmeMex{Enum.GetName(typeof(SoftwareTypes), SoftwareTypes.Server)}"))
                {
                    if(key != null)
                    {
                        var decriptedValue = key
                                .GetValue(Zenlelin.Domain.Core.Constants.Common.RegistryConstants.ServerVersionRegistryValue)?.ToString();

                        if(!string.IsNullOrEmpty(decriptedValue))
                        {
                            try
                            {
                                // The stored version may be plain text or encrypted; if decryption
                                // throws, the raw value is kept and parsed as it is.
                                decriptedValue = EncDec.Decrypt(decriptedValue, true, LicensingConstants.EncDecRenmeMexSecretKey);
                            }
                            catch
                            {
                                //do nothing
                            }

                            if (!string.IsNullOrEmpty(decriptedValue))
                            {
                                // Only the text before the first dot counts: "1.4.2" gives "1" and
                                // triggers the rewrite, while "10.0" gives "10" and changes
                                // nothing.
                                var majorVersion = decriptedValue?.Split('.').FirstOrDefault();

                                if(majorVersion == "1")
                                {
                                    var previousServerVersionKeyValue = key
                                                        .GetValue(LicensingConstants.PreviousServerVersionKeyValue)?.ToString();
                                    // The previous-version value is overwritten only if it already
                                    // holds something, and then with the encrypted form of the
                                    // current version rather than the plain text.
                                    if (!string.IsNullOrEmpty(previousServerVersionKeyValue))
                                    {
                                        key.SetValue(LicensingConstants.PreviousServerVersionKeyValue, EncDec.Encrypt(decriptedValue, true, LicensingConstants.EncDecRenmeMexSecretKey));
                                    }
                                }
                            }
                        }
                    }
                }

                return ActionResult.Success;
            }
            catch (Exception ex)
            {
                return session.LogAndSetErrorMessage(ex);
            }
        }

        [CustomAction]
        public static ActionResult RollbackLicenseSupportEndDay(Session session)
        {
            try
            {
                // Nothing happens when no support expiration date is stored; otherwise the date
                // goes to LicenseManager as a string, together with the key opened for writing.
                var licenseExpDate = LicenseRegistryManager.GetLicenseExpirationDate(SoftwareTypes.Server, LicenseExpirationTypes.SupportExpirationDate);

                if(licenseExpDate != null)
                {
                    using (var key = Registry.LocalMachine.OpenSubKey($@"SOFTWARE\\RenmeMex{Enum.GetName(typeof(SoftwareTypes), SoftwareTypes.Server)}", true))
                    {
                        LicenseManager.RollbackSupportExpirationPeriod(key, licenseExpDate.ToString());
                    }
                }

                return ActionResult.Success;
            }
            catch (Exception ex)
            {
                return session.LogAndSetErrorMessage(ex);
            }
        }

        private static void SetUpdatedLicenseVersionTrialPeriod(bool isVersionUpdate = false)
        {
           // Unlicensed servers are skipped. For licensed ones, the activation period changes only
           // when the key exists and the license version is below the application version.
           if(LicenseManager.IsLicensed(SoftwareTypes.Server))
            {
                using (var key = Registry.LocalMachine.OpenSubKey($@"SOFTWARE\\RenmeMex{Enum.GetName(typeof(SoftwareTypes), SoftwareTypes.Server)}", true))
                {
                    if (key != null && LicenseManager.IsLicenseVersionLessThenAppVersion(SoftwareTypes.Server))
                    {
                        LicenseManager.SetUpdatedActivationPeriod(key, isVersionUpdate);                      
                    }
                }
            }
        }

        /// <summary>
        /// Copies the current server version value unchanged into the previous-version value; it
        /// does no encryption itself, so the copy keeps whatever form the version value already
        /// has.
        /// </summary>
        private static void SetEncriptedPreviousRenmeMexVersion(Session session)
        {
            try
            {
                using (var key = Registry.LocalMachine.CreateSubKey($@"SOFTWARE\\RenmeMex{Enum.GetName(typeof(SoftwareTypes), SoftwareTypes.Server)}"))
                {
                    if (key != null)
                    {
                        session.Log($"SetEncriptedPreviousRenmeMexVersion: RenmeMexServer registry found");
                        var softwareVersion = key.GetValue(Zenlelin.Domain.Core.Constants.Common.RegistryConstants.ServerVersionRegistryValue)?.ToString();
                        if (!string.IsNullOrEmpty(softwareVersion))
                        {
                            var previousSupportExpDateKey = key.GetValue(LicensingConstants.PreviousSupportExpirationDateKeyValue)?.ToString();                           
                            // The copy is made only when a previous support expiration date value
                            // is present; otherwise the previous-version value is left as it was.
                            if (!string.IsNullOrEmpty(previousSupportExpDateKey))
                            {
                                key.SetValue(LicensingConstants.PreviousServerVersionKeyValue, softwareVersion);
                            }
                            session.Log($"SetEncriptedPreviousRenmeMexVersion: PreviousRenmeMexServer version was encrypted");
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so this helper never fails the install or
                // update action that calls it.
                session.Log($"Encrypting Previous RenmeMex Server version error: {ex.Message}");
            }
        }
    }
}
