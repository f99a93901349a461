using Zenlelin.Common;
using Zenlelin.Domain.Core.Common.Device;
using Zenlelin.Domain.Core.Common.MonitorKey;
using Zenlelin.Domain.Core.Constants.Web;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.Enums;
using Zenlelin.Domain.Core.Exceptions;
using Zenlelin.Domain.Core.RealtimeInteraction.Enumerations;
using Zenlelin.Domain.Core.Repositories;
using Zenlelin.Domain.Core.Roles;
using Zenlelin.Domain.Repositories;
using Zenlelin.Extensions;
using Zenlelin.Models.RealTimeInteraction.CommandPackages;
using Zenlelin.Services.Enums;
using Zenlelin.Services.Hubs;
using Zenlelin.Services.Interfaces;
using Zenlelin.Services.Model.Business.Playlist;
using Zenlelin.Services.Model.Business.Player;
using Zenlelin.Services.Model.Business.PlaylistItem;
using System;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace Zenlelin.Services.Business
{
    public partial class PlayerService : IPlayerService
    {
        /// <summary>
        /// Starts the playlist assigned to the first screen of a machine and asks that machine for
        /// faster snapshots. startLeadItem picks lead items over the whole playlist.
        /// </summary>
        public async Task StartItemsOnMonitorFromButtonAsync(string machinePhysicalAddress, string apiKey, bool startLeadItem = false)
        {
            _log.Info($"StartItemsOnMonitorFromButtonAsync - Playlist is starting on the {machinePhysicalAddress} machine");

            var user = await GetUserByApiKey(apiKey);
            // The access check runs before the screen lookup, so a caller without access gets
            // NoAccessToScreen even when the machine has no screen.
            if (!await _unitOfWork.MachinesRepository.CheckUserMachineAccessAsync(user.Id, machinePhysicalAddress))
            {
                throw new AccessRestrictedException(ExceptionMessagesWebConstants.NoAccessToScreen);
            }

            // Only the first screen returned for the machine is used; any other screens on it are
            // ignored.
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
            // A playlist with a machine address belongs to that machine and may only start there.
            // A null address lets it start on any machine.
            if (playlist.MachinePhysicalAddress != null)
            {
                if (monitor.MachinePhysicalAddress != playlist.MachinePhysicalAddress)
                {
                    throw new ArgumentException(ExceptionMessagesWebConstants.StartLocalPlaylistOnWrongLocation);
                }
            }

            var playerHandlingType = startLeadItem ? PlayerHandlingType.StartLeadItems : PlayerHandlingType.StartPlaylist;

            PlayerActionsCommandPackage playerActionsCommandPackage = new PlayerActionsCommandPackage()
            {
                NotifyIconTitle = $"'{playlist.PlaylistTitle}' starts on screen #{monitor.MonitorTitle}",
                NotifyIconText = playlist.PlaylistDescription ?? playlist.PlaylistTitle,
                ScreenId = monitor.MonitorHandler,
                Playlist = playlist,
                PlayerHandlingType = playerHandlingType
            };

            // The group is named by the machine's physical address, so every connection joined
            // under that address gets the command.
            _gatewayHubContext.Clients.Group(machinePhysicalAddress).HandlePlaylist(playerActionsCommandPackage);

            //notify all the screen users about fast snapshots
            await _gatewayHubContext.Clients.Group(machinePhysicalAddress).SetTemporarySnapshotInterval(((int)SnapshotIntervalTrigger.Playlist).ToString());

            _log.Info($"StartItemsOnMonitorFromButtonAsync - Playlist {playlist.Id} started on the {machinePhysicalAddress} machine");
        }

        /// <summary>
        /// Tag-based variant. It runs once per monitor key assigned to the user's current company.
        /// With no assigned keys it sends nothing, runs none of the checks, and only logs.
        /// </summary>
        public async Task StartItemsOnMonitorFromButtonAsync(int monitorTagId, string apiKey, bool startLeadItem = false)
        {
            _log.Info($"StartItemsOnMonitorFromButtonAsync - Playlist is starting on the {monitorTagId} screen");

            var user = await GetUserByApiKey(apiKey);

            var allAssignedMonitorKeys = await _unitOfWork.MonitorKeysRepository.GetCompanyAssignedMonitorKeysAsync(user.CurrentCompanyId, withMonitor: true);
            //check if monitor key exists and company relation exists
            foreach (var monitorKey in allAssignedMonitorKeys)
            {
                // SingleOrDefaultAsync throws if more than one screen shares this tag id. It
                // returns null, and so MonitorNotFound, when none does.
                var monitor = await _unitOfWork.MonitorsRepository.SingleOrDefaultAsync(x => x.TagId == monitorTagId);
                if (monitor == null)
                {
                    throw new RecordNotFoundException(ExceptionMessagesWebConstants.MonitorNotFound);
                }
                // Access is checked against the screen's own machine, not against the monitor
                // key's address.
                if (!await _unitOfWork.MachinesRepository.CheckUserMachineAccessAsync(user.Id, monitor.MachinePhysicalAddress))
                {
                    throw new AccessRestrictedException(ExceptionMessagesWebConstants.NoAccessToScreen);
                }

                var playlist = monitor.AssignedPlaylist;
                if (playlist == null)
                {
                    throw new RecordNotFoundException(ExceptionMessagesWebConstants.PlaylistNotFound);
                }
                if (playlist.MachinePhysicalAddress != null)
                {
                    if (monitor.MachinePhysicalAddress != playlist.MachinePhysicalAddress)
                    {
                        throw new ArgumentException(ExceptionMessagesWebConstants.StartLocalPlaylistOnWrongLocation);
                    }
                }

                var playerHandlingType = startLeadItem ? PlayerHandlingType.StartLeadItems : PlayerHandlingType.StartPlaylist;

                PlayerActionsCommandPackage playerActionsCommandPackage = new PlayerActionsCommandPackage()
                {
                    NotifyIconTitle = $"'{playlist.PlaylistTitle}' starts on screen #{monitor.MonitorTitle}",
                    NotifyIconText = playlist.PlaylistDescription ?? playlist.PlaylistTitle,
                    ScreenId = monitor.MonitorHandler,
                    Playlist = playlist,
                    PlayerHandlingType = playerHandlingType
                };

                // The command goes to the monitor key's address group rather than the screen's
                // machine, once for each key.
                _gatewayHubContext.Clients.Group(monitorKey.PhysicalAddress).HandlePlaylist(playerActionsCommandPackage);

                //notify all the screen users about fast snapshots
                await _gatewayHubContext.Clients
                            .Group(monitorKey.PhysicalAddress)
                            .SetTemporarySnapshotInterval(((int)SnapshotIntervalTrigger.Playlist).ToString());
            }

            _log.Info($"StartItemsOnMonitorFromButtonAsync - Playlist {monitorTagId} started on the {monitorTagId} screen");
        }
    }
}
