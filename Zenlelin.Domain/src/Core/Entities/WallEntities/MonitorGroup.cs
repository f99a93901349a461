/*
 * Abstract base for monitor groups: an Id, its preset, its type, and a Monitors list that starts
 * empty rather than null.
 */
using System.Collections.Generic;
using Zenlelin.Domain.Core.Enumerations.WallsEnums;

namespace Zenlelin.Domain.Core.Entities.WallEntities
{
    public abstract class MonitorGroup
    {
        public int Id { get; set; }
        public int PresetId { get; set; }
        public MonitorGroupTypes MonitorGroupType { get; set; }

        public List<WallMonitor> Monitors { get; set; } = new List<WallMonitor>();
    }
}
