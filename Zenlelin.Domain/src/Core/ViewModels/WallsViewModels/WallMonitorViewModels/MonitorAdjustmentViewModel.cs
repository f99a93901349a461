/*
 * Input for changing one monitor's compression and image settings, identified by its handler. Each
 * setting is nullable and Range lets null pass, so any subset can be sent.
 */
using System.ComponentModel.DataAnnotations;

namespace Zenlelin.Domain.Core.ViewModels.WallsViewModels.WallMonitorViewModels
{
    public class MonitorAdjustmentViewModel
    {
        [Required]
        public string MonitorHandler { get; set; }

        /// <summary>
        /// Sub-sampling allows 0 to 2, and the other three settings allow 0 to 100, inclusive.
        /// </summary>
        [Range(0, 2)]
        public int? CompressionSubSampling { get; set; }

        [Range(0, 100)]
        public int? Contrast { get; set; }

        [Range(0, 100)]
        public int? Brightness { get; set; }

        [Range(0, 100)]
        public int? CompressionQuality { get; set; }
    }
}
