/*
 * Pushes playlist start commands over a SignalR hub to player machines, either for every monitor
 * key assigned to a monitor tag or for a single monitor key. The button path resolves the user
 * from an API key and checks tag permission once, then sends a one-time command to each monitor's
 * machine group. The other public methods funnel into StartAssignedPlaylistsAsync, which checks
 * machine access for the current user per key, reloads the playlist, may override the lead item's
 * timer and may pause between keys. Failed access checks there are only logged, not thrown.
 */
using Zenlelin.Domain.Core.Entities;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using Google.Authenticator;
using Zenlelin.Common;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using Zenlelin.Infrastructure.Interfaces;
using Zenlelin.Domain.Core.Exceptions;
using Zenlelin.Models;
using Zenlelin.Services.Interfaces;
using Zenlelin.Services.Enums;
using Zenlelin.Models.RealTimeInteraction;
using Zenlelin.Models.RealTimeInteraction.CommandPackages;
using Microsoft.AspNet.SignalR;
using Zenlelin.Domain.Core.Common.MonitorKey;
using Zenlelin.Domain.Core.Constants.Web;
using Zenlelin.Domain.Core.RealtimeInteraction.Enumerations;
using Zenlelin.Services.Constants;
using PlayerHandlingType = Zenlelin.Domain.Core.RealtimeInteraction.Enumerations.PlayerHandlingType;

namespace Zenlelin.Services.Business
{
    public partial class PlayerService : IPlayerService
    {
        /// <summary>
        /// Starts each tagged monitor's assigned playlist once, as a lead or non-lead item
        /// depending on startLeadItem, and temporarily changes that machine's snapshot interval.
        /// </summary>
        public async Task StartItemsOnMonitorTagFromButtonAsync(int monitorTagId, string apiKey, bool startLeadItem)
        {
            _log.Info($"StartItemsOnMonitorTagFromButtonAsync - Playlist is starting on the {monitorTagId} tag");

            var user = await GetUserByApiKey(apiKey);
            bool permission = await _unitOfWork.MonitorTagRepository
                .DoesUserHavePermissionToMonitorTagAsync(monitorTagId, user.Id);

            // The permission check runs before any monitor keys are read, so a denied user causes
            // no hub traffic at all.
            if(!permission) throw new AccessRestrictedException(ExceptionMessagesWebConstants.NoAccessToMonitorTag);

            var keys = await _unitOfWork.MonitorTagRepository
                .GetAssignedMonitorKeysByMonitorTagIdAsync(monitorTagId);
            // A null or empty key list sends nothing and skips the completion log.
            if (keys?.Any() == true)
            {
                foreach(var key in keys)
                {
                    var monitor = await _unitOfWork.MonitorsRepository
                        .GetOneAsync(key.MonitorHandler, key.MachinePhysicalAddress);
                    var playlist = monitor.AssignedPlaylist;

                    // Monitors with no assigned playlist are skipped without any log entry.
                    if (playlist == null) continue;
                    // A playlist carrying a machine address is tied to that machine; a mismatch
                    // throws and ends the loop, while monitors handled earlier have already
                    // received their commands.
                    if(playlist.MachinePhysicalAddress != null && monitor.MachinePhysicalAddress != playlist.MachinePhysicalAddress)
                    {
                        throw new ArgumentException(ExceptionMessagesWebConstants
                            .StartLocalPlaylistOnWrongLocation);
                    }
                    var handlingType = startLeadItem ? PlayerHandlingType.OneTimeLead : PlayerHandlingType.OneTimeNonLead;
                    var package = new PlayerActionsCommandPackage
                    {
                        NotifyIconTitle = $"'{playlist.PlaylistTitle}' starts on screen #{monitor.MonitorTitle}",
                        NotifyIconText = playlist.PlaylistDescription ?? playlist.PlaylistTitle,
                        ScreenId = monitor.MonitorHandler,
                        Playlist = playlist,
                        PlayerHandlingType = handlingType
                    };

                    // The hub group is named by the machine's physical address, so every
                    // connection in that group gets the package.
                    _gatewayHubContext
                        .Clients
                        .Group(monitor
                            .MachinePhysicalAddress)
                        .HandlePlaylist(package);

                    // The Playlist trigger is sent as the string form of its GetHashCode result.
                    await _gatewayHubContext
                        .Clients
                        .Group(monitor
                            .MachinePhysicalAddress)
                        .SetTemporarySnapshotInterval(
                            SnapshotIntervalTrigger.Playlist.GetHashCode().ToString());
                }
                _log.Info($"StartItemsOnMonitorTagFromButtonAsync - Playlists started on the {monitorTagId} tag");
            }
        }

        /// <summary>
        /// No tag permission check happens here; access is checked per key for the current user
        /// inside StartAssignedPlaylistsAsync.
        /// </summary>
        public async Task StartItemsOnMonitorTagAsync(int monitorTagId, TimeSpan? timerInterval, int delay, bool shouldWaitUntilAssigned)
        {
            var keys = await _unitOfWork.MonitorTagRepository
                .GetAssignedMonitorKeysByMonitorTagIdAsync(monitorTagId);
            if (keys?.Any() == true)
            {
                // Passing monitorTagId lets the helper store the delay on the tag.
                await StartAssignedPlaylistsAsync(keys.ToArray(), timerInterval, delay, shouldWaitUntilAssigned, monitorTagId);
                _log.Info($"StartItemsOnMonitorTagAsync - Playlist is starting on the {monitorTagId} tag");
            }
        }

        /// <summary>
        /// With no tag id, a nonzero delay still pauses but is never stored.
        /// </summary>
        public async Task StartAssignedPlaylistAsync(MonitorKey key, TimeSpan? timerInterval, int delay, bool shouldWaitUntilAssigned)
        {
            await StartAssignedPlaylistsAsync(new[] { key }, timerInterval, delay, shouldWaitUntilAssigned);
        }

        /// <summary>
        /// For each key with machine access and an assigned playlist, builds and sends a start
        /// package; keys are processed strictly in order because each may block for the delay.
        /// </summary>
        private async Task StartAssignedPlaylistsAsync(MonitorKey[] keys, TimeSpan? timerInterval, int delay, bool shouldWaitUntilAssigned, int? monitorTagId = null)
        {
            foreach (var key in keys)
            {
                _log.Info($"StartAssignedPlaylistAsync - Playlist starts on the machine {key} " +
                          $"by user {_currentUserDataService.UserName.Value}");

                bool hasMachineAccess = await _unitOfWork.MachinesRepository
                    .CheckUserMachineAccessAsync(_currentUserDataService.UserId.Value, key.MachinePhysicalAddress);
                if (hasMachineAccess)
                {
                    var monitor = await _unitOfWork.MonitorsRepository.GetOneAsync(key.MonitorHandler, key.MachinePhysicalAddress);
                    if (monitor?.AssignedPlaylist != null)
                    {
                        // The playlist is replaced by a fresh fetch by id, and the timer override
                        // and the package below use that fetched object.
                        monitor.AssignedPlaylist = await _unitOfWork.PlaylistsRepository.GetOneAsync(monitor.AssignedPlaylist.Id);
                        // shouldWaitUntilAssigned picks DelayedStart over Start.
                        var handlingType = shouldWaitUntilAssigned ? PlayerHandlingType.DelayedStart : PlayerHandlingType.Start;

                        if (timerInterval != null)
                        {
                            // Only the first lead item is changed, and only when it already has a
                            // timer config.
                            var leadItem = monitor.AssignedPlaylist.PlaylistItems.FirstOrDefault(i => i.IsLead);
                            if (leadItem?.TimerConfig != null)
                            {
                                leadItem.TimerConfig.TimerInterval = timerInterval.Value;
                            }
                        }

                        var package = new PlayerActionsCommandPackage
                        {
                            NotifyIconTitle = $"'{monitor.AssignedPlaylist.PlaylistTitle}' starts on screen #{monitor.MonitorTitle}",
                            NotifyIconText = monitor.AssignedPlaylist.PlaylistDescription ?? monitor.AssignedPlaylist.PlaylistTitle,
                            ScreenId = key.MonitorHandler,
                            Playlist = monitor.AssignedPlaylist,
                            PlayerHandlingType = handlingType
                        };

                        _gatewayHubContext
                            .Clients
                            .Group(key.MachinePhysicalAddress)
                            .HandlePlaylist(package);

                        // Delay is in seconds: a delay of 5 blocks for 5 × MillisecondsInSecond
                        // milliseconds. The pause follows every started key, the last one
                        // included.
                        if (delay != 0)
                        {
                            // The same delay value is written to the tag again for each started
                            // key.
                            if (monitorTagId != null)
                                await _unitOfWork.MonitorTagRepository.SetPdfPlaylistDelayToMonitorTagAsync(monitorTagId.Value, delay);

                            // Thread.Sleep blocks the current thread instead of yielding as an
                            // await would.
                            Thread.Sleep(delay * WebConstants.MillisecondsInSecond);
                        }
                        _log.Info($"StartAssignedPlaylistAsync - Playlist started on the machine {key} " +
                                  $"by user {_currentUserDataService.UserName.Value}");
                    }
                    else
                    {
                        // A missing monitor or playlist is reported with the no-permission message
                        // and only logged at info level.
                        var message = string.Format(ExceptionMessages.NoPermissionToTheScreen,
                            _currentUserDataService.UserId.Value, key.MonitorHandler);
                        _log.InfoFormat(message);
                    }
                }
                else
                {
                    // Keys on machines the current user cannot access are logged and skipped; the
                    // loop continues with the next key.
                    var message = string.Format(ExceptionMessages.NoPermissionToTheScreenWithPhysicalAddress,
                        _currentUserDataService.UserId.Value, key.MachinePhysicalAddress, key.MonitorHandler);
                    _log.InfoFormat(message);
                }
            }
        }
    }
}
