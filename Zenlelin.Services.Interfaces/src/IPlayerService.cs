/*
 * Declares the playback control contract for monitors. Most operations take a MonitorKey or a
 * params array of them. The button entry points instead name a machine physical address, a monitor
 * handler string or a monitor tag id, and some also carry an API key. Every member except
 * RequestScreensRefresh returns a Task.
 */
using Zenlelin.Domain.Core.Common.MonitorKey;
using Zenlelin.Domain.Core.Enumerations;
using Zenlelin.Domain.Core.ViewModels.MonitorControlViewModels;
using Zenlelin.Domain.Core.ViewModels.PlaylistViewModels;
using System;
using System.Threading.Tasks;

namespace Zenlelin.Services.Interfaces
{
    public interface IPlayerService
    {
        void RequestScreensRefresh(string user);
        Task PlayBackward(MonitorKey monitorKey);
        Task PlayForward(MonitorKey monitorKey, string apiKey = null);
        Task PlayForwardFromButtonAsync(string machinePhysicalAddress, string monitorHandler, string apiKey);
        Task RefreshContent(MonitorKey monitorKey);
        /// <summary>
        /// delay, monitorTagId, shouldWaitUntilAssigned and timerInterval come before keys. Passing
        /// only keys therefore needs a named argument, or all of the earlier values given
        /// positionally.
        /// </summary>
        Task StartAssignedPlaylistAsync(int delay = 0, int? monitorTagId = null, bool shouldWaitUntilAssigned = false, TimeSpan? timerInterval = null, params MonitorKey[] keys);
        Task StartPlaylist(StartPlaylistViewModel model);
        Task StartItemsOnMonitorFromButtonAsync(string machinePhysicalAddress, string apiKey, bool startLeadItem);
        Task StartItemsOnMonitorTagFromButtonAsync(int monitorTagId, string apiKey, bool startLeadItem);
        Task StopPlaylist(params MonitorKey[] keys);
        Task CleanMonitor(CleanViewModel monitor);
        Task StartPlaylistOnAllAssignedMonitors(int playlistId);
        Task StopPlaylistsOnAllAssignedMonitorsAsync(System.Collections.Generic.IEnumerable<int> playlistsIds);
        Task HandleTimerOnPlaylistAsync(TimeSpan timerInterval, TimerAction timerAction, params MonitorKey[] keys);
    }
}
