using System.Collections.Generic;
using Microsoft.Win32;
using Zenlelin.Common.Domain.Models.WallsModels;
using AldeLix.Walls.Models;

namespace AldeLix.Walls.Interfaces
{
    /// <summary>
    /// spacedesk's registry settings: its monitors, walls and presets.
    /// </summary>
    public interface ISpaceWallRegistryService
    {
        /// <summary>
        /// RegistryKey holds an open registry handle until it is disposed.
        /// </summary>
        RegistryKey GetHLocalRegisteryKey();

        Preset GetPresetFromRegistry();

        void SavePreset(Preset preset);

        void SaveExtendedGroup(List<WallMonitor> extendedMonitors);

        void SaveMonitorGroups(IEnumerable<AdjustedMonitorsGroup> monitorGroups);

        List<IdentityScreenModel> GetScreensDetails();

        void DeleteMonitorFromWall(string monitorName);

        void SetDwordToMonitor(string monitorName, string valueName, object value);
    }
}
