/*
 * Holds the width and height of one monitor, keyed by its monitor handler and its group's Id.
 */
namespace Zenlelin.Domain.Core.Entities.WallEntities
{
    public class ArtisticOwnSize
    {
        public string MonitorHandler { get; set; }
        public int MonitorGroupId { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
