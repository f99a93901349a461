using System.Linq;
using System.Reflection;
using log4net;
using Zenlelin.Domain.Core.Entities;
using AldeLix.DraroLio.Data_management;
using AldeLix.DraroLio.ScreenManager;
using AldeLix.Services.Singletones;

namespace AldeLix.CommandPackageEntities
{
    /// <summary>
    /// The server's new view of one screen, sent when its title, start options or assigned
    /// playlist change: the local screen takes them over and the local store is rewritten.
    /// </summary>
    public class ChangeScreenCommandPackage : AbstractCommandPackage
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public Monitor Screen { get; set; }

        /// <summary>
        /// False when no screen is sent or none of this machine's screens has that id.
        /// </summary>
        public override bool Action()
        {
            var screen = ScreenManager.ScreenInfoList?.FirstOrDefault(s => s.ScreenID == ScreenId);
            if (Screen == null || screen == null)
            {
                log.Warn($"ChangeScreen: screen {ScreenId} is not on this machine.");
                return false;
            }

            if (Screen.AssignedPlaylist?.PlaylistItems != null)
            {
                SynchService.SynchFiles(Screen.AssignedPlaylist.PlaylistItems);
            }

            screen.Name = Screen.MonitorTitle;
            screen.StartOptions = Screen.StartOptions;
            screen.AssignedPlaylist = Screen.AssignedPlaylist;
            screen.UpdateNameOnSplash(Screen.MonitorTitle);

            var screens = ScreenManager.ScreenInfoList;
            new UnitOfWork().ScreensRepository.InsertAllScreensAtOnce(ref screens);
            return true;
        }
    }
}
