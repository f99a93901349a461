/*
 * Sends player commands to client machines through a SignalR hub group named by each machine's
 * physical address. One method plays a single monitor's content backward; the other starts a
 * playlist on every monitor it is assigned to. Both check the current user's machine access
 * through the unit of work before sending. Both then await SetTemporarySnapshotInterval on the
 * machine group with the Playlist trigger.
 */
using Zenlelin.Common;
using Zenlelin.Domain.Core;
using Zenlelin.Domain.Core.Common.MonitorKey;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.Exceptions;
using Zenlelin.Domain.Core.RealtimeInteraction.Enumerations;
using Zenlelin.Models.RealTimeInteraction.CommandPackages;
using Zenlelin.Services.Enums;
using Zenlelin.Services.Interfaces;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using System;
using System.Threading.Tasks;

namespace Zenlelin.Services.Business
{
    public partial class PlayerService : IPlayerService
    {
        #region Methods
        public async Task PlayBackwardAsync(MonitorKey monitorKey)
        {
            _log.Info($"PlayBackward - Content is playing backward on the monitor {monitorKey?.MachinePhysicalAddress + " " + monitorKey?.MonitorHandler}");

            // Access is checked before any command is built, so a denied user gets an exception
            // and no message reaches the machine group.
            if (!await _unitOfWork.MachinesRepository.CheckUserMachineAccessAsync(_currentUserDataService.UserId.Value, monitorKey.MachinePhysicalAddress))
            {
                throw new AccessRestrictedException(Zenlelin.Domain.Core.Constants.Web.ExceptionMessagesWebConstants.NoAccessToScreen);
            }

            var commandPackage = new PlayerActionsCommandPackage
            {
                NotifyIconTitle = $"Backwards",
                NotifyIconText = $"Screen Id: {monitorKey.MonitorHandler}.",
                ScreenId = monitorKey.MonitorHandler,
                PlayerHandlingType = Domain.Core.RealtimeInteraction.Enumerations.PlayerHandlingType.Backwards
            };

            // The whole machine group receives the package; ScreenId inside it tells the client
            // which monitor the command targets.
            _gatewayHubContext.Clients.Group(monitorKey.MachinePhysicalAddress).HandlePlaylist(commandPackage);

            _log.Info($"PlayBackward - Content was played backward on the monitor {monitorKey?.MachinePhysicalAddress + " " + monitorKey?.MonitorHandler}");


            // The trigger goes to the client as the string form of the enum member's hash code.
            // This runs only after the command has been sent.
            await SetTemporarySnapshotInterval(_gatewayHubContext.Clients.Group(monitorKey.MachinePhysicalAddress), SnapshotIntervalTrigger.Playlist.GetHashCode().ToString());
        }

        public async Task StartPlaylistOnAllAssignedMonitors(int playlistId)
        {
            _log.Info($"{string.Format("StartPlaylistOnAllAssignedMonitors - Playlist {0} is starting on all ", playlistId)}assignerd monitors by user {_currentUserDataService.UserName.Value}");

            // All monitors whose assigned playlist matches are fetched in one query and then
            // handled one by one.
            var monitors = await _unitOfWork.MonitorsRepository.GetByAssignedPlaylistAsync(playlistId);
            foreach (var monitor in monitors)
            {
                _log.Info($"{string.Format("StartPlaylistOnAllAssignedMonitors - Playlist {0} is starting on {1} ", playlistId, monitor.MachinePhysicalAddress)}{monitor.MonitorHandler} by user {_currentUserDataService.UserName.Value}");

                // Access is checked per monitor. A denied monitor is logged and skipped rather
                // than throwing, so one call can start the playlist on some screens and not
                // others.
                if (await _unitOfWork.MachinesRepository.CheckUserMachineAccessAsync(_currentUserDataService.UserId.Value, monitor.MachinePhysicalAddress))
                {
                    // Title and text come from the monitor's assigned playlist. The text falls
                    // back to the playlist title when the description is null.
                    var commandPackage = new PlayerActionsCommandPackage
                    {
                        NotifyIconTitle = $"'{monitor.AssignedPlaylist.PlaylistTitle}' starts on screen #{monitor.MonitorTitle}",
                        NotifyIconText = monitor.AssignedPlaylist.PlaylistDescription ?? monitor.AssignedPlaylist.PlaylistTitle,
                        ScreenId = monitor.MonitorHandler,
                        Playlist = monitor.AssignedPlaylist,
                        PlayerHandlingType = PlayerHandlingType.Start
                    };

                    _gatewayHubContext.Clients.Group(monitor.MachinePhysicalAddress).HandlePlaylist(commandPackage);

                    _log.Info($"{string.Format("StartPlaylistOnAllAssignedMonitors - Playlist {0} was started on ", playlistId)}{monitor.MachinePhysicalAddress} {monitor.MonitorHandler} by user {_currentUserDataService.UserName.Value}");
                }
                else
                {
                    // The format arguments are, in order, the user id, the machine address and the
                    // monitor handler.
                    string message = string.Format(Constants.ExceptionMessages.NoPermissionToTheScreenWithPhysicalAddress,
                        _currentUserDataService.UserId.Value, monitor.MachinePhysicalAddress, monitor.MonitorHandler);
                    _log.InfoFormat(message);
                }
            }

            // FilterMonitorsKeysByMonitors receives every fetched monitor, including any skipped
            // by the access check above.
            var hardwareMonitorsKeys = FilterMonitorsKeysByMonitors(monitors);
            foreach (var hardwareMonitorKey in hardwareMonitorsKeys)
            {
                await SetTemporarySnapshotInterval(_gatewayHubContext.Clients.Group(hardwareMonitorKey.MachinePhysicalAddress), SnapshotIntervalTrigger.Playlist.GetHashCode().ToString());
            }
        }
        #endregion
    }
}
