using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.RealtimeInteraction.Enumerations;

namespace Zenlelin.Models.RealTimeInteraction.CommandPackages
{
    public class PlayerActionsCommandPackage : AbstractCommandPackage
    {
        public Playlist Playlist { get; set; }

        /// <summary>
        /// Tells the agent which player action to apply to Playlist.
        /// </summary>
        public PlayerHandlingType PlayerHandlingType { get; set; }
    }
}
