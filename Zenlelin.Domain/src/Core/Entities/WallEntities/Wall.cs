/*
 * A grid-shaped adjusted group with rows, columns, Besel correction sizes, zoom and display flags;
 * LockedArea has no initializer, so it starts null.
 */
namespace Zenlelin.Domain.Core.Entities.WallEntities
{
    public class Wall : AdjustedMonitorsGroups
    {
        public int Rows { get; set; }
        public int Columns { get; set; }
        public bool IsAligned { get; set; }
        public int BeselCorrectionWidth { get; set; }
        public int BeselCorrectionHeight { get; set; }
        public double Zoom { get; set; }
        public bool IsSizeLocked { get; set; }
        public bool IsGridVisible { get; set; }
        public bool IsCalibrated { get; set; }
        public LockedArea LockedArea { get; set; }
    }
}
