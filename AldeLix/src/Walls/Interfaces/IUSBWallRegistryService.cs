using System.Collections.Generic;
using Zenlelin.Common.Domain.Models.WallsModels;

namespace AldeLix.Walls.Interfaces
{
    /// <summary>
    /// OSBASE's registry settings: its monitors, walls and presets.
    /// </summary>
    public interface IUSBWallRegistryService
    {
        Preset GetPresetFromRegistry();

        void SavePreset(Preset preset);

        void SaveExtendedGroup(List<WallMonitor> extendedMonitors);

        /// <summary>
        /// Removes every device and wall entry at once, not a single one.
        /// </summary>
        void DeleteAllDevicesAndWalls();

        void SetMonitorIdMappingValue(WallMonitor monitor);

        int GetMonitorsCountFromRegistry();
    }
}
