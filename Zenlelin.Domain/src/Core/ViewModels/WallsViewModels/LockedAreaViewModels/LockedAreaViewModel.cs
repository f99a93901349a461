/*
 * Read model of a locked area: the wall id and the four edge coordinates as doubles.
 */
namespace Zenlelin.Domain.Core.ViewModels.WallsViewModels.LockedAreaViewModels
{
    public class LockedAreaViewModel
    {
        public int WallId { get; set; }

        public double TopPoint { get; set; }

        public double LeftPoint { get; set; }

        public double RightPoint { get; set; }

        public double BottomPoint { get; set; }
    }
}
