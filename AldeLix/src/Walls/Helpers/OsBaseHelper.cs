using System;
using System.Diagnostics;
using System.Linq;
using Microsoft.Win32;
using Zenlelin.Common.Domain.Enums.Walls;
using AldeLix.Walls.Constants;

namespace AldeLix.Walls.Helpers
{
    /// <summary>
    /// Whether the OSBASE display driver is installed and running, and which version it is.
    /// </summary>
    public static class OsBaseHelper
    {
        /// <summary>
        /// Looks for OSBASE among the installed programs, 64-bit and 32-bit.
        /// </summary>
        public static bool CheckIsAppInstalled()
        {
            return GetDisplayVersion() != null;
        }

        /// <summary>
        /// The major number of the installed OSBASE, e.g. "3.1.2" gives Third; null when it is not
        /// installed or the number is not one the agent knows.
        /// </summary>
        public static OSBASEVersionType? GetAppVersion()
        {
            var displayVersion = GetDisplayVersion();
            if (displayVersion == null || !int.TryParse(displayVersion.Split('.')[0], out var major)
                || !Enum.IsDefined(typeof(OSBASEVersionType), major))
            {
                return null;
            }

            return (OSBASEVersionType)major;
        }

        /// <summary>
        /// OSBASE runs when its device manager service process is up.
        /// </summary>
        public static bool IsOSBaseRunning()
        {
            return Process.GetProcessesByName(ValueConstants.DdmgrServiceName).Any();
        }

        private static string GetDisplayVersion()
        {
            foreach (var uninstallKeyName in new[] { OsBaseConstants.InstalledInWindowsAppsKey, OsBaseConstants.InstalledInWindows64AppsKey })
            {
                using (var uninstallKey = Registry.LocalMachine.OpenSubKey(uninstallKeyName))
                {
                    if (uninstallKey == null)
                    {
                        continue;
                    }

                    foreach (var appKeyName in uninstallKey.GetSubKeyNames())
                    {
                        using (var appKey = uninstallKey.OpenSubKey(appKeyName))
                        {
                            var name = appKey?.GetValue(OsBaseConstants.ApplicationNameRegistryKey) as string;
                            if (name != null && name.StartsWith(OsBaseConstants.OsbaseApplicationName, StringComparison.OrdinalIgnoreCase))
                            {
                                return appKey.GetValue(OsBaseConstants.ApplicationVersionRegistryKey) as string ?? string.Empty;
                            }
                        }
                    }
                }
            }

            return null;
        }
    }
}
