/*
 * Two installer custom actions that write registry values and always return Success, logging any
 * exception instead of failing the install. One replaces the plain server version under the
 * server's HKLM SOFTWARE key with its encrypted form, using the same secret key that the licensing
 * actions pass to EncDec.Decrypt. The other writes a DWORD delay-time value under a display key in
 * the 64-bit registry view.
 */
using Zenlelin.Common;
using Zenlelin.Common.Domain.Constants.Licensing;
using Zenlelin.Common.Domain.Enums.Licensing;
using Zenlelin.Common.Encryption;
using Zenlelin.Common.Licensing;
using Zenlelin.Common.Registry;
using Zenlelin.Domain.Core.Constants.Common;
using Microsoft.Deployment.WindowsInstaller;
using BRINENIA.CustomAction.Constants;
using BRINENIA.CustomAction.Extensions;
using Microsoft.Win32;
using System;
using System.Management;

namespace BRINENIA.CustomAction.CustomActions
{
    public class RegistryCustomActions
    {
        [CustomAction]
        public static ActionResult EncryptRenmeMexVersion(Session session)
        {
            try
            {
                // CreateSubKey returns a writable key and creates it if it is missing; an absent
                // or empty version value leaves the key unchanged.
                using (var key = Registry.LocalMachine.CreateSubKey($@"SOFTWARE\\RenmeMex{Enum.GetName(typeof(SoftwareTypes), SoftwareTypes.Server)}"))
                {
                    if (key != null)
                    {
                        session.Log($"EncryptRenmeMexVersion: RenmeMexServer registry found");
                        var softwareVersion = key.GetValue(Zenlelin.Domain.Core.Constants.Common.RegistryConstants.ServerVersionRegistryValue)?.ToString();
                        if (!string.IsNullOrEmpty(softwareVersion))
                        {
                            // The encrypted string replaces the plain version under the same value
                            // name, which is the value FixPreviousServerVersionOnUpdate first
                            // tries to decrypt.
                            key.SetValue(Zenlelin.Domain.Core.Constants.Common.RegistryConstants.ServerVersionRegistryValue, EncDec.Encrypt(softwareVersion, true, LicensingConstants.EncDecRenmeMexSecretKey));
                            session.Log($"EncryptRenmeMexVersion: RenmeMexServer version was encrypted");
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                session.Log($"Encrypting RenmeMex Server version error: {ex.Message}");
            }


            return ActionResult.Success;
        }

        [CustomAction]
        public static ActionResult SetOsbaseDelayTime(Session session)
        {
            try
            {
                // Registry64 targets the native 64-bit hive even when the installer runs as a
                // 32-bit process, where plain Registry.LocalMachine would be redirected to
                // WOW6432Node.
                using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)
                            .CreateSubKey(BRINENIA.CustomAction.Constants.RegistryConstants.OsbaseIDisplayKeyName, true))
                {
                    // The value is stored as a DWORD and replaces any existing value of that name;
                    // the writable CreateSubKey above creates the display key if it does not
                    // exist.
                    key.SetValue(BRINENIA.CustomAction.Constants.RegistryConstants.OsbaseDelayTimeValueName, BRINENIA.CustomAction.Constants.RegistryConstants.OsbaseInfinityDelayTimeValue, RegistryValueKind.DWord);
                    session.Log($"SetOsbaseDelayTime: DelayTime registry added");
                }
            }
            catch (Exception ex)
            {
                session.Log($"SetOsbaseDelayTime error: {ex.Message}");
            }

            return ActionResult.Success;
        }
    }
}
