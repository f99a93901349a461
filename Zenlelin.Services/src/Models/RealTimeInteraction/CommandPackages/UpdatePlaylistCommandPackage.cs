using Zenlelin.Domain.Core.Entities;

namespace Zenlelin.Models.RealTimeInteraction.CommandPackages
{
    public class UpdatePlaylistCommandPackage : AbstractCommandPackage
    {
        public Playlist Playlist { get; set; }
    }
}
