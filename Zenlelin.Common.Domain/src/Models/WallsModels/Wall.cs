/*
 * An adjusted group laid out as a Rows by Columns grid. It carries BeselCorrection width and
 * height, zoom, alignment, size-lock, grid and calibration flags, and a LockedArea that stays null
 * until assigned.
 */
namespace Zenlelin.Common.Domain.Models.WallsModels
{
    public class Wall : AdjustedMonitorsGroup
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
