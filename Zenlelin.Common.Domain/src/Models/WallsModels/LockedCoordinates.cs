/*
 * A top-left double position for one monitor, keyed by its handler and group id.
 */
namespace Zenlelin.Common.Domain.Models.WallsModels
{
    public class LockedCoordinates
    {
        public string MonitorHandler { get; set; }

        public int MonitorGroupId { get; set; }

        public double TopPoint { get; set; }

        public double LeftPoint { get; set; }
    }
}
