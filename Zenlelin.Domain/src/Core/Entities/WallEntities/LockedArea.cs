/*
 * Four edge positions, stored as doubles, for a locked area tied to one wall by WallId.
 */
namespace Zenlelin.Domain.Core.Entities.WallEntities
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
