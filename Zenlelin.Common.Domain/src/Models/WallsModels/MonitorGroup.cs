/*
 * Abstract base for every monitor group: id, preset id, group type and a monitor list. The list
 * starts empty, so it is non-null unless a caller replaces it with null.
 */
using Zenlelin.Common.Domain.Enums.Walls;
using System.Collections.Generic;

namespace Zenlelin.Common.Domain.Models.WallsModels
{
    public abstract class MonitorGroup
    {
        public int Id { get; set; }

        public int PresetId { get; set; }

        public MonitorGroupTypes MonitorGroupType { get; set; }

        public List<WallMonitor> Monitors { get; set; } = new List<WallMonitor>();
    }
}
