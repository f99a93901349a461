/*
 * Holds a saved layout: one extended group, a list of walls and a list of mirror groups. All three
 * start non-empty-null, so lookups work on a fresh preset. IsUpdated starts true.
 */
using System.Collections.Generic;
using System.Linq;

namespace Zenlelin.Common.Domain.Models.WallsModels
{
    public class Preset
    {
        public string Id { get; set; }

        public string Title { get; set; }

        public bool IsUpdated { get; set; } = true;

        public string MachinePhysicalAddress { get; set; }

        public ExtendedGroup ExtendedGroup { get; set; } = new ExtendedGroup();

        public List<Wall> Walls { get; set; } = new List<Wall>();

        public List<MirrorGroup> MirrorGroups { get; set; } = new List<MirrorGroup>();

        public double Quality { get; set; }

        /// <summary>
        /// Searches wall monitors first, then mirror group monitors, then the extended group, and
        /// returns the first whose handler equals the argument, or null. The search is lazy and
        /// stops at the first match, so a handler present in two groups resolves to its wall. If
        /// any list or group it walks is set to null, the call throws.
        /// </summary>
        public WallMonitor GetMonitorByMonitorHandler(string monitorHandler) =>
            Walls.SelectMany(wall => wall.Monitors)
                .Concat(MirrorGroups.SelectMany(mirrorGroup => mirrorGroup.Monitors))
                .Concat(ExtendedGroup.Monitors)
                .FirstOrDefault(monitor => monitor.MonitorHandler == monitorHandler);
    }
}
