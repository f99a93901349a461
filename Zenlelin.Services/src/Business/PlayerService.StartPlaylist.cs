/*
 * Starts a playlist on one monitor of a machine for the current user. It checks the user's access
 * to the machine and the playlist, loads both records, and makes sure a machine-bound playlist is
 * only started on its own machine. It then sends a command to the SignalR group named by the
 * machine's physical address. Finally it asks that group to switch to a temporary snapshot
 * interval.
 */
using System;
using Zenlelin.Common;
using Zenlelin.Domain.Core.Constants.Web;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.Exceptions;
using Zenlelin.Domain.Core.RealtimeInteraction.Enumerations;
using Zenlelin.Infrastructure.Interfaces.Repositories;
using Zenlelin.Models.RealTimeInteraction.CommandPackages;
using Zenlelin.Services.Interfaces;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using Zenlelin.Services.Enums;
using System.Threading.Tasks;
using Zenlelin.Domain.Core.ViewModels.MonitorControlViewModels;

namespace Zenlelin.Services.Business
{
    public partial class PlayerService : IPlayerService
    {
        public async Task StartPlaylist(StartPlaylistViewModel model)
        {
            _log.Info($"StartPlaylist - Playlist {model?.IdPlaylist} starts on the {model?.MachinePhysicalAddress} " +
                      $"machine by user {_currentUserDataService.UserName.Value}");


            // Both access checks run before any record is loaded, so a user without rights gets
            // AccessRestrictedException instead of a not-found error.
            if (!await _unitOfWork.MachinesRepository.CheckUserMachineAccessAsync(_currentUserDataService.UserId.Value, model.MachinePhysicalAddress))
            {
                throw new AccessRestrictedException(ExceptionMessagesWebConstants.NoAccessToScreen);
            }

            if (!await _unitOfWork.PlaylistsRepository.CheckUserPlaylistAccessAsync(_currentUserDataService.UserId.Value, model.IdPlaylist))
            {
                throw new AccessRestrictedException(ExceptionMessagesWebConstants.NoAccessToPlaylist);
            }

            var playlist = await _unitOfWork.PlaylistsRepository.GetOneAsync(model.IdPlaylist);

            var monitor = await _unitOfWork.MonitorsRepository.GetOneAsync(model.MonitorHandler, model.MachinePhysicalAddress);

            if (playlist == null) throw new RecordNotFoundException(ExceptionMessagesWebConstants.PlaylistNotFound);
            if (monitor == null) throw new RecordNotFoundException(ExceptionMessagesWebConstants.PlaylistNotFound);
            // A playlist with a null MachinePhysicalAddress may start on any monitor. One with an
            // address must match the monitor's machine: a playlist bound to machine A sent to a
            // monitor on machine B throws ArgumentException.
            if (playlist.MachinePhysicalAddress != null && monitor.MachinePhysicalAddress != playlist.MachinePhysicalAddress)
            {
                throw new ArgumentException(ExceptionMessagesWebConstants.StartLocalPlaylistOnWrongLocation);
            }

            // When ShouldWaitUntilAssigned is true, the player receives DelayedStart instead of
            // Start.
            PlayerHandlingType handlingType = model.ShouldWaitUntilAssigned ? PlayerHandlingType.DelayedStart : PlayerHandlingType.Start;

            var command = new PlayerActionsCommandPackage
            {
                NotifyIconTitle = $"'{playlist.PlaylistTitle}' starts on screen #{monitor.MonitorTitle}",
                NotifyIconText = playlist.PlaylistDescription ?? playlist.PlaylistTitle,
                ScreenId = monitor.MonitorHandler,
                Playlist = playlist,
                PlayerHandlingType = handlingType
            };

            // The result of this call is not awaited, so the method continues to the snapshot
            // request without waiting on it.
            _gatewayHubContext.Clients.Group(model.MachinePhysicalAddress).HandlePlaylist(command);

            // The Playlist trigger is sent as its integer value converted to a string, not as the
            // enum name.
            var maintainResult = _gatewayHubContext.Clients.Group(model.MachinePhysicalAddress)
                .SetTemporarySnapshotInterval(((int)SnapshotIntervalTrigger.Playlist).ToString());

            // Awaiting here means the completion log below is written only after the
            // snapshot-interval call's task finishes.
            await maintainResult;


            _log.Info($"StartPlaylist - Playlist {model?.IdPlaylist} started on the {model?.MachinePhysicalAddress} " +
                      $"machine by user {_currentUserDataService.UserName.Value}");
        }
    }
}
