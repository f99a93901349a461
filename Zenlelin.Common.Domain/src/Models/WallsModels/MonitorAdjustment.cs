/*
 * Per-monitor image settings keyed by handler, each nullable, just like the matching WallMonitor
 * properties.
 */
namespace Zenlelin.Common.Domain.Models.WallsModels
{
    public class MonitorAdjustment
    {
        public string MonitorHandler { get; set; }

        public int? CompressionSubSampling { get; set; }

        public int? Contrast { get; set; }

        public int? Brightness { get; set; }

        public int? CompressionQuality { get; set; }
    }
}
