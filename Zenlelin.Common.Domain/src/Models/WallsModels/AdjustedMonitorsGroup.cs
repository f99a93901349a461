/*
 * Abstract base that adds a title, resolution, size, angle, wall index and an optional group id to
 * MonitorGroup. Wall and MirrorGroup extend it, while ExtendedGroup derives from MonitorGroup
 * directly.
 */
namespace Zenlelin.Common.Domain.Models.WallsModels
{
    public abstract class AdjustedMonitorsGroup : MonitorGroup
    {
        public int? GroupId { get; set; }

        public int? WallIndex { get; set; }

        public string Title { get; set; }

        public int ResolutionWidth { get; set; }

        public int ResolutionHeight { get; set; }
        public int Width { get; set; }

        public int Height { get; set; }

        public int WallAngle { get; set; }
    }
}
