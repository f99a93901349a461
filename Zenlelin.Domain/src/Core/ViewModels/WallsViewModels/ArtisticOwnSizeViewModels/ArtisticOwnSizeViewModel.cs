/*
 * Read model placing a monitor, by handler and group id, at top and left coordinates stored as
 * doubles.
 */
namespace Zenlelin.Domain.Core.ViewModels.WallsViewModels.ArtisticOwnSizeViewModels
{
    public class ArtisticOwnSizeViewModel
    {
        public string MonitorHandler { get; set; }

        public int MonitorGroupId { get; set; }

        public double TopPoint { get; set; }

        public double LeftPoint { get; set; }
    }
}
