/*
 * Image settings for one monitor, keyed by handler; each setting is nullable, so an unset value
 * stays null.
 */
namespace Zenlelin.Domain.Core.Entities.WallEntities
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
