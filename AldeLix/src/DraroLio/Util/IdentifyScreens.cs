using System.Collections.Generic;
using System.Linq;
using AldeLix.Walls.Interfaces;
using AldeLix.Walls.Managers;
using AldeLix.Walls.Models;

namespace AldeLix.DraroLio.Util
{
    /// <summary>
    /// Ties a Windows display name such as \\.\DISPLAY2 to the unique id of the monitor attached
    /// to it, the monitor's registry key, which stays the same when the display numbers change.
    /// </summary>
    public static class IdentifyScreens
    {
        /// <summary>
        /// The unique id of the active monitor on that display; the display name itself when no
        /// monitor is known for it.
        /// </summary>
        public static string GetUniqueIdByScreenName(string screenName)
        {
            var monitor = ScreenManager.ScreenManager.MonitorsInfo
                .FirstOrDefault(m => m.Device_Name.StartsWith(screenName + "\\"));

            return monitor?.Registry_Key ?? screenName;
        }

        /// <summary>
        /// The display the monitor with that unique id is on; the id itself when no monitor has it
        /// (then it is a display name, see GetUniqueIdByScreenName).
        /// </summary>
        public static string GetScreenNameByUniqueId(string uniqueId)
        {
            var monitor = ScreenManager.ScreenManager.MonitorsInfo
                .FirstOrDefault(m => m.Registry_Key == uniqueId);
            if (monitor == null)
            {
                return uniqueId;
            }

            var lastSeparator = monitor.Device_Name.LastIndexOf('\\');
            return lastSeparator > 0 ? monitor.Device_Name.Substring(0, lastSeparator) : monitor.Device_Name;
        }

        /// <summary>
        /// The address of the client that shows each spacedesk display; empty without spacedesk.
        /// </summary>
        public static List<IdentityScreenModel> GetScreensIps()
        {
            var registryService = WallsSettingsManager.GetRegistryService() as ISpaceWallRegistryService;
            return registryService?.GetScreensDetails() ?? new List<IdentityScreenModel>();
        }
    }
}
