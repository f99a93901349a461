/*
 * Read model of a wall. It extends AdjustedMonitorsGroupViewModel with the same grid, Besel
 * correction, zoom, flag and locked-area fields as CreateWallViewModel, but without validation.
 */
namespace Zenlelin.Domain.Core.ViewModels.WallsViewModels.WallViewModels
{
    using AbstractGroupViewModels;
    using LockedAreaViewModels;

    public class WallViewModel : AdjustedMonitorsGroupViewModel
    {
        public int Rows { get; set; }

        public int Columns { get; set; }

        public bool IsAligned { get; set; }

        public int BeselCorrectionWidth { get; set; }

        public int BeselCorrectionHeight { get; set; }

        public decimal Zoom { get; set; }

        public bool IsSizeLocked { get; set; }

        public bool IsGridVisible { get; set; }

        public bool IsCalibrated { get; set; }

        /// <summary>
        /// LockedArea stays null until set.
        /// </summary>
        public LockedAreaViewModel LockedArea { get; set; }
    }
}
