/*
 * Top and left positions of one monitor, keyed by its handler and group Id.
 */
namespace Zenlelin.Domain.Core.Entities.WallEntities
{
    public class LockedCoordinates
    {
        public string MonitorHandler { get; set; }
        public int MonitorGroupId { get; set; }
        public double TopPoint { get; set; }
        public double LeftPoint { get; set; }
    }
}
