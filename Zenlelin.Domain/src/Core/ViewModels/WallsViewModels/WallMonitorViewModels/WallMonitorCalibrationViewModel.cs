/*
 * Input carrying one monitor's calibrated geometry and image settings.
 */
namespace Zenlelin.Domain.Core.ViewModels.WallsViewModels.WallMonitorViewModels
{
    using System.ComponentModel.DataAnnotations;

    public class WallMonitorCalibrationViewModel
    {
        [Required]
        [MaxLength(50)]
        public string ScreenName { get; set; }

        /// <summary>
        /// WallIndex is the only nullable field, and null passes its 0 to 31 range.
        /// </summary>
        [Range(0, 31)]
        public int? WallIndex { get; set; }

        /// <summary>
        /// Width, Height and Angle are plain ints, so Required never fails and only Range rejects
        /// negatives such as -1. The positions have no range and may be negative.
        /// </summary>
        [Required]
        [Range(0, int.MaxValue)]
        public int Width { get; set; }

        [Required]
        [Range(0, int.MaxValue)]
        public int Height { get; set; }

        [Required]
        public int LeftPosition { get; set; }

        [Required]
        public int TopPosition { get; set; }

        [Required]
        [Range(0, int.MaxValue)]
        public int Angle { get; set; }

        /// <summary>
        /// Because they are non-nullable, the four image settings are always checked. An omitted
        /// value is 0, which lies inside each range.
        /// </summary>
        [Range(0, 100)]
        public int CompressionQuality { get; set; }

        [Range(0, 2)]
        public int CompressionSubSampling { get; set; }

        [Range(0, 100)]
        public int Brightness { get; set; }

        [Range(0, 100)]
        public int Contrast { get; set; }
    }
}
