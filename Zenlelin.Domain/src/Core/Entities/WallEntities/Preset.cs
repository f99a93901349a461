/*
 * Groups a machine's wall layout: one extended group and lists of walls and mirror groups, all
 * created empty, so a new preset needs no null checks.
 */
using System.Collections.Generic;

namespace Zenlelin.Domain.Core.Entities.WallEntities
{
    public class Preset
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string MachinePhysicalAddress { get; set; }
        public double Quality { get; set; }
        public ExtendedGroup ExtendedGroup { get; set; } = new ExtendedGroup();
        public List<Wall> Walls { get; set; } = new List<Wall>();
        public List<MirrorGroup> MirrorGroups { get; set; } = new List<MirrorGroup>();
    }
}
