using System.Linq;
using System.Reflection;
using log4net;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.RealtimeInteraction.Enumerations;
using AldeLix.DraroLio.ScreenManager;
using AldeLix.Services.Singletones;

namespace AldeLix.CommandPackageEntities
{
    /// <summary>
    /// A player command for one screen: start, stop, step or refresh its playlist.
    /// </summary>
    public class PlayerActionsCommandPackage : AbstractCommandPackage
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public Playlist Playlist { get; set; }

        public PlayerHandlingType PlayerHandlingType { get; set; }

        /// <summary>
        /// Starts name the playlist to play; their files are fetched first. DelayedStart starts as
        /// the agent does at its own start, with the players' start-up pauses. OneTimeLead and
        /// OneTimeNonLead play only the playlist's lead items, or only the others. False when the
        /// screen is not on this machine, a start has no playlist, or the type is unknown.
        /// </summary>
        public override bool Action()
        {
            var screen = ScreenManager.ScreenInfoList?.FirstOrDefault(s => s.ScreenID == ScreenId);
            if (screen?.ContentManager == null)
            {
                log.Warn($"PlayerActions: screen {ScreenId} is not on this machine.");
                return false;
            }

            switch (PlayerHandlingType)
            {
                case PlayerHandlingType.Forwards:
                    screen.ContentManager.MoveNext();
                    return true;
                case PlayerHandlingType.Backwards:
                    screen.ContentManager.MovePrevious();
                    return true;
                case PlayerHandlingType.Stop:
                    screen.ContentManager.StopContent(true);
                    return true;
                case PlayerHandlingType.Refresh:
                    if (Playlist == null)
                    {
                        return false;
                    }

                    screen.ContentManager.RefreshContent(Playlist);
                    return true;
                case PlayerHandlingType.Start:
                case PlayerHandlingType.DelayedStart:
                case PlayerHandlingType.OneTimeLead:
                case PlayerHandlingType.OneTimeNonLead:
                    if (Playlist?.PlaylistItems == null)
                    {
                        return false;
                    }

                    // The package's playlist is its own copy, so it is narrowed in place.
                    if (PlayerHandlingType == PlayerHandlingType.OneTimeLead || PlayerHandlingType == PlayerHandlingType.OneTimeNonLead)
                    {
                        var lead = PlayerHandlingType == PlayerHandlingType.OneTimeLead;
                        Playlist.PlaylistItems = Playlist.PlaylistItems.Where(i => i.IsLead == lead).ToList();
                    }

                    SynchService.SynchFiles(Playlist.PlaylistItems);
                    screen.ContentManager.StartContent(Playlist, PlayerHandlingType == PlayerHandlingType.DelayedStart);
                    return true;
                default:
                    log.Warn($"PlayerActions: unknown handling type {PlayerHandlingType}.");
                    return false;
            }
        }
    }
}
