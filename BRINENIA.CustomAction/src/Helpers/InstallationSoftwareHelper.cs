using System;
using System.Reflection;
using log4net;
using Microsoft.Win32;
using Zenlelin.Common.Domain.Constants.Licensing;

namespace BRINENIA.WPFWizard.Helpers
{
    public static class InstallationSoftwareHelper
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// True when an installed-program entry (64-bit or 32-bit list) has a DisplayName
        /// containing applicationName, ignoring case. A registry that can't be read counts as
        /// not installed.
        /// </summary>
        public static bool IsApplicationInstalled(string applicationName)
        {
            try
            {
                // On a 64-bit OS the 64-bit view is opened so neither uninstall key path is
                // redirected, and each list is read from its own path.
                using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32))
                {
                    foreach (var uninstallKeyName in new[] { LicensingConstants.InstalledApps32KeyValue, LicensingConstants.InstalledApps64KeyValue })
                    {
                        using (var uninstallKey = baseKey.OpenSubKey(uninstallKeyName))
                        {
                            if (uninstallKey == null)
                            {
                                continue;
                            }

                            foreach (var appKeyName in uninstallKey.GetSubKeyNames())
                            {
                                using (var appKey = uninstallKey.OpenSubKey(appKeyName))
                                {
                                    // Subkeys that can't be opened or lack a string DisplayName
                                    // are skipped. An empty applicationName matches the first
                                    // entry that has one.
                                    var displayName = appKey?.GetValue("DisplayName") as string;
                                    if (displayName != null && displayName.IndexOf(applicationName, StringComparison.OrdinalIgnoreCase) >= 0)
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A null applicationName also ends up here, giving an error log entry and false.
                _logger.Error(e.Message);
            }

            return false;
        }
    }
}
