/*
 * Input for a wall. It extends CreateAdjustedMonitorsGroupViewModel with grid size, Besel
 * correction, zoom, display flags and an optional locked area.
 */
namespace Zenlelin.Domain.Core.ViewModels.WallsViewModels.WallViewModels
{
    using AbstractGroupViewModels;
    using LockedAreaViewModels;
    using System.ComponentModel.DataAnnotations;

    public class CreateWallViewModel : CreateAdjustedMonitorsGroupViewModel
    {
        /// <summary>
        /// Rows, Columns and both BeselCorrection values must be non-negative. Required alone never
        /// fails on these ints.
        /// </summary>
        [Required]
        [Range(0, int.MaxValue)]
        public int Rows { get; set; }

        [Required]
        [Range(0, int.MaxValue)]
        public int Columns { get; set; }

        [Required]
        public bool IsAligned { get; set; }

        [Required]
        [Range(0, int.MaxValue)]
        public int BeselCorrectionWidth { get; set; }

        [Required]
        [Range(0, int.MaxValue)]
        public int BeselCorrectionHeight { get; set; }

        /// <summary>
        /// Range on this decimal is inclusive, so 0.5 and 3 pass, while 0.4 and 3.1 fail.
        /// </summary>
        [Required]
        [Range(0.5, 3)]
        public decimal Zoom { get; set; }

        [Required]
        public bool IsSizeLocked { get; set; }

        [Required]
        public bool IsGridVisible { get; set; }

        [Required]
        public bool IsCalibrated { get; set; }

        /// <summary>
        /// LockedArea has no Required attribute and may be null.
        /// </summary>
        public CreateLockedAreaViewModel LockedArea { get; set; }
    }
}
