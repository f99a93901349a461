/*
 * Input for calibrating a wall: its index, size, calibrated flag, and per-monitor calibration
 * values.
 */
namespace Zenlelin.Domain.Core.ViewModels.WallsViewModels.WallViewModels
{
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using WallsViewModels.WallMonitorViewModels;

    public class WallCalibrationViewModel
    {
        /// <summary>
        /// Because WallIndex is nullable, Required rejects null, and Range then limits it to 0
        /// through 31.
        /// </summary>
        [Required]
        [Range(0, 31)]
        public int? WallIndex { get; set; }

        [Required]
        [Range(0, int.MaxValue)]
        public int Width { get; set; }

        [Required]
        [Range(0, int.MaxValue)]
        public int Height { get; set; }

        [Required]
        public bool IsCalibrated { get; set; }

        /// <summary>
        /// Monitors carries no attribute and may be null.
        /// </summary>
        public IEnumerable<WallMonitorCalibrationViewModel> Monitors { get; set; }
    }
}
