/*
 * Read model of locked coordinates, tying a top and left point to a monitor handler and a monitor
 * group id.
 */
namespace Zenlelin.Domain.Core.ViewModels.WallsViewModels.LockedCoordinatesViewModels
{
    public class LockedCoordinatesViewModel
    {
        public string MonitorHandler { get; set; }

        public int MonitorGroupId { get; set; }

        public double TopPoint { get; set; }

        public double LeftPoint { get; set; }
    }
}
