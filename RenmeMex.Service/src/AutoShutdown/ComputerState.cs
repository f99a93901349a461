/*
 * Carries out a power or display action chosen by an enum value. Reboot and shutdown launch the
 * Windows shutdown tool with its restart or power-off switch. App restart is handed to the client
 * control. The display actions run a batch file found below a root folder, which is located by
 * walking up from the running program's base directory.
 */
using System.Diagnostics;
using System.IO;
using RenmeMex.Service.Helpers;

namespace RenmeMex.Service.AutoShutdown
{
    using System;

    /// <summary>
    /// The computer state type
    /// </summary>
    public enum ComputerStateType
    {
        Reboot,
        Shutdown,
        MonitorsOff,
        MonitorsOn,
        RestartApp
    }

    /// <summary>
    /// The computer state.
    /// </summary>
    internal static class ComputerState
    {
        /// <summary>
        /// Sets the state.
        /// </summary>
        /// <param name="computerState"> The computer state. </param>
        public static void SetState(ComputerStateType computerState)
        {
            // Values outside the listed cases match no case and do nothing.
            switch (computerState)
            {
                case ComputerStateType.Reboot:
                    Process.Start(new ProcessStartInfo(StaticData.ShutDownExeName, StaticData.RestartParameter));
                    break;

                case ComputerStateType.Shutdown:
                    Process.Start(new ProcessStartInfo(StaticData.ShutDownExeName, StaticData.ShutDownParameter));
                    break;

                case ComputerStateType.RestartApp:
                    ClientControl.AldeLix.Restart();
                    break;

                case ComputerStateType.MonitorsOff:
                    // The batch path begins with a separator, so it is appended directly to the
                    // root. For example, a root of C:\Apps\Root gives
                    // C:\Apps\Root\Desktop.Client\Common\TurnOffDisplays.bat.
                    RunProcessHelper.ExecuteAppAsLoggedOnUser(GetApplicationPath() + StaticData.DisplaysOffBatPath);
                    break;

                case ComputerStateType.MonitorsOn:
                    RunProcessHelper.ExecuteAppAsLoggedOnUser(GetApplicationPath() + StaticData.DisplaysOnBatPath);
                    break;
            }
        }

        /// <summary>
        /// Get the application path.
        /// </summary>
        internal static string GetApplicationPath()
        {
            return GetRootDirectoryPath(AppContext.BaseDirectory);
        }

        /// <summary>
        /// Gets root directory path.
        /// </summary>
        /// <returns> The <see cref="string"/>. </returns>
        private static string GetRootDirectoryPath(string path)
        {
            // Climbs one parent per pass, comparing the end of the path case-insensitively.
            // Starting from C:\Apps\Root\Service with a marker of Root, it stops at C:\Apps\Root.
            // If no ancestor matches, the parent of the drive root is null, so null is returned.
            while (path != null && !path.EndsWith("Monitors AnyWhere", StringComparison.OrdinalIgnoreCase))
                path = Directory.GetParent(path)?.FullName;
            return path;
        }
    }
}
