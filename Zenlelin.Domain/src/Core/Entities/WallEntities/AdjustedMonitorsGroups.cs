/*
 * Abstract base that adds a title, wall index, resolution and size to MonitorGroup; Wall and
 * MirrorGroup derive from it, and ExtendedGroup does not.
 */
namespace Zenlelin.Domain.Core.Entities.WallEntities
{
    public abstract class AdjustedMonitorsGroups : MonitorGroup
    {
        public int? GroupId { get; set; }
        public int? WallIndex { get; set; }
        public string Title { get; set; }
        public int ResolutionWidth { get; set; }
        public int ResolutionHeight { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public bool? IsInit { get; set; }
    }
}
