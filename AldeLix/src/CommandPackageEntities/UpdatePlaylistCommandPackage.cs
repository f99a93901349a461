/*
 * Applies an edited playlist to every screen whose current playlist has the same Id, by comparing
 * items by Id. Action refuses a null or empty playlist, then runs Update on a new thread. For each
 * matching screen, Update removes items the new playlist lacks, adds items the screen lacks, and
 * updates items present in both whose contents differ. It then swaps in the new playlist as both
 * current and assigned. If the running app was among the changed items, UpdateCurrentItem
 * refreshes it. Each helper catches its own errors, logs them, shows a tray notification and
 * reports to the server, so a failed step does not stop the later ones.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Zenlelin.Common.Comparers;
using Zenlelin.Domain.Core.Constants.Desktop;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.Enumerations;
using AldeLix.DraroLio;
using AldeLix.DraroLio.Info_classes;
using AldeLix.DraroLio.ScreenManager;
using AldeLix.DraroLio.Util;
using AldeLix.Services.Singletones;
using AldeLix.Services.UIworkers;

namespace AldeLix.CommandPackageEntities
{
    public class UpdatePlaylistCommandPackage : AbstractCommandPackage
    {
        public Playlist Playlist { get; set; }
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override bool Action()
        {
            // false means no thread was started; true only means the update began, not that it
            // succeeded.
            if (Playlist == null || Playlist.PlaylistItems == null || !Playlist.PlaylistItems.Any()) return false;
            var T = new Thread(Update);
            T.Start();
            return true;
        }

        private void Update()
        {

            try
            {
                // The query is lazy and is evaluated again by Any and by the foreach, so the
                // per-screen check below repeats its condition and also guards a null item list.
                var screens = ScreenManager.ScreenInfoList.Where(scr => scr.CurrentPlaylist?.Id == Playlist.Id);

                if (!screens.Any()) return;

                foreach (var scr in screens)
                {
                    var curPlaylist = scr.CurrentPlaylist;
                    if (curPlaylist == null || curPlaylist.Id != Playlist.Id || curPlaylist.PlaylistItems == null) continue;
                    // Items are matched only by Id. For example, current Ids {1,2,3} and new Ids
                    // {2,3,4} give {1} to remove here and {4} to add below.
                    var toRemove = curPlaylist.PlaylistItems.Where(x => Playlist.PlaylistItems.All(y => y.Id != x.Id));
                    // Materializing the lazy query keeps it from being re-run by Any and by
                    // RemoveItems.
                    var playlistItems = toRemove as PlaylistItem[] ?? toRemove.ToArray();
                    var singleAppStop = false;
                    if (playlistItems.Any())
                    {
                        RemoveItems( scr, playlistItems);
                        // When the new playlist has a single item, its content is restarted.
                        // singleAppStop then skips the modified-item pass, since the restart
                        // already uses the new data.
                        if (Playlist.PlaylistItems.Count == 1)
                        {
                            singleAppStop = true;
                            scr.ContentManager.StartContent(Playlist, false);
                        }
                    }
                    // curPlaylist still holds the old playlist here, because the screen's playlist
                    // is only replaced further down.
                    var toAdd = Playlist.PlaylistItems.Where(x => curPlaylist.PlaylistItems.All(y => y.Id != x.Id));
                    var playlistItems1 = toAdd as PlaylistItem[] ?? toAdd.ToArray();
                    if (playlistItems1.Any())
                    {
                        AddItems( scr, playlistItems1);
                    }

                    var currentLauncherEquals = false;
                    if (!singleAppStop)
                    {
                        // An item counts as modified when both playlists contain its Id but
                        // ObjectComparer finds the two objects different; the new versions are the
                        // ones passed on.
                        var modified = Playlist.PlaylistItems.Where(item => curPlaylist.PlaylistItems.Any(x => x.Id == item.Id && !ObjectComparer.AreObjectsSame(x, item))).ToList();
                        if (modified != null && modified.Any())
                        {
                            UpdateItems( scr, modified);
                            // Set only when the app now running on the screen is one of the
                            // modified items; only in that case is it refreshed below.
                            currentLauncherEquals = modified.Select(i => i.Id).ToList().Contains(scr.ContentManager.CurrentApp.ID.Value);
                        }
                    }
                    // Taken from the old playlist before it is replaced, so curItem.Launcher is
                    // the old launcher, whose Id UpdateCurrentItem compares with the new one.
                    var curItem = scr.CurrentPlaylist.PlaylistItems.FirstOrDefault(i => i.Id == scr.ContentManager.CurrentApp.ID.Value);

                    scr.CurrentPlaylist = Playlist;
                    scr.AssignedPlaylist = Playlist;

                    if (currentLauncherEquals)
                    {
                        UpdateCurrentItem(scr, curItem.Launcher.Id);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception that reaches this catch ends the loop, so screens after the
                // failing one keep their old playlist.
                log.Error(ex);
                TrayIconService.Instance.ShowNotification(TrayIconNotificationConstants.UpdatingApplicationError, ex.Message, 5, System.Windows.Forms.ToolTipIcon.Error);
                ServerInteractionProvider.ReportErrorAsync(string.Format(ReportErrorMessages.UpdatingPlaylist, ex.Message), null, ex, ErrorType.ClientError);
            }
        }

        private void AddItems(ScreenInfo1 screen, IEnumerable<PlaylistItem> itemsToAdd)
        {
            // Synchronization runs outside this method's try. A failure here therefore propagates
            // to Update's catch and stops the remaining steps for all screens.
            SynchService.SynchFiles(itemsToAdd);
            try
            {
                // Items for which Nativize returns null are dropped, and nothing is started if
                // none remain.
                var appInfos = itemsToAdd.Select(x => NativizeApp.Nativize(x, screen)).Where(x => x != null).ToList();
                if (appInfos.Any())
                {
                    // In SingleApp mode the whole playlist is restarted instead of adding apps one
                    // by one to the running set.
                    if (screen.ContentManager.ContentMode == ScreenContentMode.SingleApp) screen.ContentManager.StartContent(Playlist, false);
                    else
                    {
                        foreach (var a in appInfos)
                            screen.AddAppToCurrentRuntime(a);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
                TrayIconService.Instance.ShowNotification(TrayIconNotificationConstants.AddingApplicationError, ex.Message, 5, System.Windows.Forms.ToolTipIcon.Error);
                ServerInteractionProvider.ReportErrorAsync(string.Format(ReportErrorMessages.AddingAppToOngoingPlaylist, ex.Message), screen, ex, ErrorType.ClientError);
            }
        }

        private void RemoveItems(ScreenInfo1 screen, IEnumerable<PlaylistItem> itemsToRemove)
        {
            try
            {
                // A failure on one item ends the loop, so the items after it stay in the runtime.
                foreach (var x in itemsToRemove)
                {
                    screen.RemoveAppFromCurrentRuntime(x.Id);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
                TrayIconService.Instance.ShowNotification(TrayIconNotificationConstants.RemovingApplicationError, ex.Message, 5, System.Windows.Forms.ToolTipIcon.Error);
                ServerInteractionProvider.ReportErrorAsync(string.Format(ReportErrorMessages.RemovingAppFromOngoingPlaylist, ex.Message), screen, ex, ErrorType.ClientError);
            }
        }

        private void UpdateItems(ScreenInfo1 screen, List<PlaylistItem> playlistItems)
        {
            try
            {
                screen.UpdateAppsInCurrentRuntime(playlistItems);
            }
            catch (Exception ex)
            {
                log.Error(ex);
                TrayIconService.Instance.ShowNotification(TrayIconNotificationConstants.UpdatingApplicationError, ex.Message, 5, System.Windows.Forms.ToolTipIcon.Error);
                ServerInteractionProvider.ReportErrorAsync(string.Format(ReportErrorMessages.UpdatingAppsInOngoingPlaylist, ex.Message), screen, ex, ErrorType.ClientError);
            }
        }

        /// <summary>
        /// Runs after the screen's playlist has been replaced. The item looked up here therefore
        /// carries the new launcher, while oldLauncherId is the launcher from the old playlist.
        /// </summary>
        private void UpdateCurrentItem(ScreenInfo1 scr, int oldLauncherId)
        {
            try
            {
                var curItem =
                    scr.CurrentPlaylist.PlaylistItems.FirstOrDefault(
                        i => i.Id == scr.ContentManager.CurrentApp.ID.Value);
                // An unchanged launcher titled "ZENLELINChromeLauncher" is updated in place; any other
                // case restarts the content or the single app.
                if (oldLauncherId == curItem.Launcher.Id &&
                    curItem.Launcher.LauncherTitle ==
                    "ZENLELINChromeLauncher")
                {
                    scr.ContentManager.UpdateMcl();
                }
                else
                {
                    // In SingleApp mode the assigned playlist, which is now the new one, is
                    // restarted; otherwise the item is nativized again and the running application
                    // is updated from it.
                    if (scr.ContentManager.ContentMode == ScreenContentMode.SingleApp)
                    {
                        scr.ContentManager.StartContent(scr.AssignedPlaylist, false);
                    }
                    else
                    {
                        var appInfo = NativizeApp.Nativize(curItem, scr);
                        scr.ContentManager.UpdateApplication(appInfo, true);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
                TrayIconService.Instance.ShowNotification(TrayIconNotificationConstants.UpdatingCurrentApplicationError, ex.Message, 5, System.Windows.Forms.ToolTipIcon.Error);
                ServerInteractionProvider.ReportErrorAsync(string.Format(ReportErrorMessages.UpdatingAppsInOngoingPlaylist, ex.Message), scr, ex, ErrorType.ClientError);
            }
        }
    }
}
