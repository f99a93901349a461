/*
 * Sends timer and stop-playlist commands over SignalR to player machines, each addressed through a
 * hub group named by the machine's physical address. Each target is checked with
 * CheckUserMachineAccessAsync for the current user before a command is sent, and a refused target
 * is only logged. After the commands, both methods call SetTemporarySnapshotInterval with the
 * Playlist trigger for each group from the filtered key or monitor list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using AutoMapper;
using log4net;
using Zenlelin.Domain.Core.Common.MonitorKey;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.Enumerations;
using Zenlelin.Domain.Core.RealtimeInteraction.Enumerations;
using Zenlelin.Models.RealTimeInteraction.CommandPackages;
using Zenlelin.Services.Interfaces;
using Microsoft.AspNet.SignalR;
using Monitor = Zenlelin.Domain.Core.Entities.Monitor;
using Zenlelin.Services.Constants;
using Zenlelin.Services.Enums;
using Zenlelin.Services.Helpers;

namespace Zenlelin.Services.Business
{
    public partial class PlayerService : IPlayerService
    {
        #region Public methods

        #region Playlists

        /// <summary>
        /// The interval and action are passed unchanged to every permitted machine's HandleTimer
        /// call.
        /// </summary>
        public async Task StartTimerOnPlaylistAsync(TimeSpan timerInterval, TimerAction timerAction, MonitorKey[] keys)
        {
            _log.Info($"StartTimerOnPlaylistAsync - Timer starts on the machines by user { _currentUserDataService.UserName.Value }");
            // A null array logs the start line and sends nothing. An empty array passes through
            // both loops without any calls.
            if (keys == null)
            {
                return;
            }
            foreach (var key in keys)
            {
                // Each Task.Run is awaited before the next key starts, so keys are handled one
                // after another, in array order.
                await Task.Run(async () =>
                {
                    _log.Info($"StartTimerOnPlaylistAsync - Timer starts on the machine {key} "
                              + $"by user { _currentUserDataService.UserName.Value }");
                    // Access is checked per key, so a denied key is skipped without stopping the
                    // others.
                    if (await _unitOfWork.MachinesRepository.CheckUserMachineAccessAsync(_currentUserDataService.UserId.Value, key.MachinePhysicalAddress))
                    {
                        // The call goes to the whole group, so every connection joined under that
                        // physical address receives it, not just one monitor.
                        _gatewayHubContext.Clients.Group(key.MachinePhysicalAddress).HandleTimer(timerInterval, timerAction);
                        _log.Info($"StartTimerOnPlaylistAsync - Timer started on the machine {key} "
                                  + $"by user { _currentUserDataService.UserName.Value }");
                    }
                    else
                    {
                        // The format arguments are the user id, the physical address and the
                        // monitor handler, in that order.
                        var message = string.Format(ExceptionMessages.NoPermissionToTheScreenWithPhysicalAddress, _currentUserDataService.UserId.Value, key.MachinePhysicalAddress, key.MonitorHandler);
                        _log.InfoFormat(message);
                    }
                });
            }

            // This loop starts only after every key has been processed, and it walks the filtered
            // list rather than the raw array.
            foreach (var key in FilterMonitorsKeysByMachinePhysicalAddress(keys))
            {
                // The trigger is sent as the enum's integer value converted to a string.
                await SetTemporarySnapshotInterval(_gatewayHubContext.Clients.Group(key.MachinePhysicalAddress), ((int)SnapshotIntervalTrigger.Playlist).ToString());
            }
        }

        /// <summary>
        /// For every given playlist, each monitor it is assigned to gets a Stop command, subject to
        /// the same per-machine access check.
        /// </summary>
        public async Task StopPlaylistsOnAllAssignedMonitorsAsync(IEnumerable<int> playlistsIds)
        {
            _log.Info($"StopPlaylistsOnAllAssignedMonitorsAsync - Playlists are stoppimg on all assignerd monitors by user { _currentUserDataService.UserName.Value }");
            // A null or empty sequence does nothing beyond the first log line.
            if (playlistsIds != null && playlistsIds.Any())
            {
                foreach (var playlistId in playlistsIds)
                {
                    _log.Info($"StopPlaylistsOnAllAssignedMonitorsAsync - Playlist {playlistId} is stopping on all assignerd "
                              + $"monitors by user { _currentUserDataService.UserName.Value }");

                    // The monitor list is loaded per playlist, so a monitor assigned to two given
                    // playlists is visited once for each.
                    var monitors = await _unitOfWork.MonitorsRepository.GetByAssignedPlaylistAsync(playlistId);

                    foreach (var monitor in monitors)
                    {
                        _log.Info($"StopPlaylistsOnAllAssignedMonitorsAsync - Playlist {playlistId} is stopping on {monitor.MachinePhysicalAddress} "
                                  + $"{monitor.MonitorHandler} by user { _currentUserDataService.UserName.Value }");

                        if (await _unitOfWork.MachinesRepository.CheckUserMachineAccessAsync(_currentUserDataService.UserId.Value, monitor.MachinePhysicalAddress))
                        {
                            // The package is built per monitor, so ScreenId selects which screen
                            // on the machine stops, while the notify texts are what the player
                            // shows.
                            PlayerActionsCommandPackage commandPackage = new PlayerActionsCommandPackage
                            {
                                NotifyIconTitle = "Stop Playlist",
                                NotifyIconText = $"Screen Id: {monitor.MonitorHandler}.",
                                ScreenId = monitor.MonitorHandler,
                                PlayerHandlingType = PlayerHandlingType.Stop
                            };
                        
                            // The command is sent to the machine group, and the package's ScreenId
                            // selects the screen.
                            _gatewayHubContext.Clients
                                .Group(monitor.MachinePhysicalAddress)
                                .HandlePlaylist(commandPackage);

                            _log.Info($"StopPlaylistsOnAllAssignedMonitorsAsync - Playlist {playlistId} was stopped on "
                                      + $"{monitor.MachinePhysicalAddress} {monitor.MonitorHandler} by user {_currentUserDataService.UserName.Value}");
                        }
                        else
                        {
                            var message = string.Format(ExceptionMessages.NoPermissionToTheScreenWithPhysicalAddress, _currentUserDataService.UserId.Value, monitor.MachinePhysicalAddress, monitor.MonitorHandler);
                            _log.InfoFormat(message);
                        }
                    }

                    // Snapshot intervals are set after each playlist's monitors have all been sent
                    // Stop, once per entry in the filtered list.
                    foreach (var monitor in FilterMonitorsKeysByMonitors(monitors))
                    {
                        await SetTemporarySnapshotInterval(_gatewayHubContext.Clients.Group(monitor.MachinePhysicalAddress), ((int)SnapshotIntervalTrigger.Playlist).ToString());
                    }
                }
            }
        }
        #endregion
        #endregion
    }
}
