/*
 * Starts a monitor's assigned playlist on a machine in response to a button press, given the
 * machine's physical address and an API key. The API key resolves the user, who must have access
 * to that machine. The first monitor found for the machine supplies the playlist. A command
 * package goes to the hub group named after the machine address, followed by a request for a
 * temporary snapshot interval.
 */
using Zenlelin.Common;
using Zenlelin.Domain.Core.Common.MonitorKey;
using Zenlelin.Domain.Core.Constants.Web;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.Exceptions;
using Zenlelin.Domain.Core.RealtimeInteraction.Enumerations;
using Zenlelin.Models.RealTimeInteraction.CommandPackages;
using Zenlelin.Services.Enums;
using Zenlelin.Services.Interfaces;
using System;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace Zenlelin.Services.Business
{
    public partial class PlayerService : IPlayerService
    {
        public async Task StartItemsOnMonitorFromButtonAsync(string machinePhysicalAddress, string apiKey, bool startLeadItem = false)
        {
            _log.Info($"StartItemsOnMonitorFromButtonAsync - Playlist is starting on the {machinePhysicalAddress} machine");

            var user = await GetUserByApiKey(apiKey);
            if (!await _unitOfWork.MachinesRepository.CheckUserMachineAccessAsync(user.Id, machinePhysicalAddress))
            {
                throw new AccessRestrictedException(ExceptionMessagesWebConstants.NoAccessToScreen);
            }

            // Only the first monitor returned for the machine is used. Without one,
            // RecordNotFoundException is thrown before any hub message is sent.
            var monitor = (await _unitOfWork.MonitorsRepository.GetByMachineAsync(machinePhysicalAddress)).FirstOrDefault();
            if (monitor == null)
            {
                throw new RecordNotFoundException(ExceptionMessagesWebConstants.MonitorNotFound);
            }

            var playlist = monitor.AssignedPlaylist;
            if (playlist == null)
            {
                throw new RecordNotFoundException(ExceptionMessagesWebConstants.PlaylistNotFound);
            }
            // A playlist that carries a machine address can only start on a monitor with that same
            // address. A null address lets it start on any machine.
            if (playlist.MachinePhysicalAddress != null)
            {
                if (monitor.MachinePhysicalAddress != playlist.MachinePhysicalAddress)
                {
                    throw new ArgumentException(ExceptionMessagesWebConstants.StartLocalPlaylistOnWrongLocation);
                }
            }

            // startLeadItem picks the one-time handling mode; the default false yields
            // OneTimeNonLead.
            var playerHandlingType = startLeadItem ? PlayerHandlingType.OneTimeLead : PlayerHandlingType.OneTimeNonLead;

            // The notification text falls back to the title when the description is null, and
            // ScreenId carries the monitor's handler value.
            PlayerActionsCommandPackage playerActionsCommandPackage = new PlayerActionsCommandPackage()
            {
                NotifyIconTitle = $"'{playlist.PlaylistTitle}' starts on screen #{monitor.MonitorTitle}",
                NotifyIconText = playlist.PlaylistDescription ?? playlist.PlaylistTitle,
                ScreenId = monitor.MonitorHandler,
                Playlist = playlist,
                PlayerHandlingType = playerHandlingType
            };

            _gatewayHubContext.Clients.Group(machinePhysicalAddress).HandlePlaylist(playerActionsCommandPackage);

            //notify all the screen users about fast snapshots
            await _gatewayHubContext.Clients.Group(machinePhysicalAddress).SetTemporarySnapshotInterval(((int)SnapshotIntervalTrigger.Playlist).ToString());

            // Reached only when no check threw and the snapshot call completed.
            _log.Info($"StartItemsOnMonitorFromButtonAsync - Playlist {playlist.Id} started on the {machinePhysicalAddress} machine");
        }
    }
}
