/*
 * Four double edge values for an area, tied to a wall through WallId.
 */
namespace Zenlelin.Common.Domain.Models.WallsModels
{
    public class LockedArea
    {
        public int WallId { get; set; }

        public double TopPoint { get; set; }

        public double LeftPoint { get; set; }

        public double RightPoint { get; set; }

        public double BottomPoint { get; set; }
    }
}
