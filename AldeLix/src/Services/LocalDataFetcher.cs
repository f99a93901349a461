using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Zenlelin.Domain.Core.RealtimeInteraction.Notifications;

namespace AldeLix.Services
{
    /// <summary>
    /// What this machine offers to play: the programs installed on it.
    /// </summary>
    public static class LocalDataFetcher
    {
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        private const string Uninstall32Key = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall";

        /// <summary>
        /// Installed programs whose uninstall entry names an existing .exe as its icon, once per
        /// program path.
        /// </summary>
        public static List<LocalLauncherViewModel> FindLaunchers()
        {
            var launchers = new List<LocalLauncherViewModel>();
            foreach (var root in new[] { Registry.LocalMachine, Registry.CurrentUser })
            {
                foreach (var keyName in new[] { UninstallKey, Uninstall32Key })
                {
                    using (var uninstallKey = root.OpenSubKey(keyName))
                    {
                        if (uninstallKey == null)
                        {
                            continue;
                        }

                        foreach (var appKeyName in uninstallKey.GetSubKeyNames())
                        {
                            using (var appKey = uninstallKey.OpenSubKey(appKeyName))
                            {
                                var title = appKey?.GetValue("DisplayName") as string;
                                var icon = (appKey?.GetValue("DisplayIcon") as string)?.Split(',')[0].Trim('"');
                                if (!string.IsNullOrWhiteSpace(title) && icon != null
                                    && icon.EndsWith(".exe", System.StringComparison.OrdinalIgnoreCase) && File.Exists(icon))
                                {
                                    launchers.Add(new LocalLauncherViewModel { LauncherTitle = title, Path = icon });
                                }
                            }
                        }
                    }
                }
            }

            return launchers.GroupBy(l => l.Path.ToLowerInvariant()).Select(g => g.First()).ToList();
        }
    }
}
