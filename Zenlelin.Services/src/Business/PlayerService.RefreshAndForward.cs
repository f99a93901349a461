/*
 * Sends player control commands to a machine's connected gateway clients: a refresh that carries
 * the monitor's assigned playlist, and a forward skip. Each method resolves the acting user and
 * checks that user's access to the machine by physical address. It then builds a
 * PlayerActionsCommandPackage and pushes it to the SignalR group named after that address. On
 * success, both methods then ask the same group to switch to a temporary snapshot interval keyed
 * to the playlist trigger.
 */
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Zenlelin.Common;
using Zenlelin.Domain.Core.Common.MonitorKey;
using Zenlelin.Domain.Core.Constants.Web;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.Exceptions;
using Zenlelin.Domain.Core.RealtimeInteraction.Enumerations;
using Zenlelin.Models.RealTimeInteraction.CommandPackages;
using Zenlelin.Services.Enums;
using Zenlelin.Services.Interfaces;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;

namespace Zenlelin.Services.Business
{
    public partial class PlayerService : IPlayerService
    {
        public async Task RefreshContent(MonitorKey key)
        {
            _log.Info($"RefreshContent - Content is refreshing on the monitor " +
                      $"{key?.MachinePhysicalAddress} {key?.MonitorHandler} by user {_currentUserDataService.UserName.Value}");

            // Access is checked for the signed-in user only; RefreshContent has no API-key path,
            // unlike PlayForward.
            var userHasAccess = await _unitOfWork.MachinesRepository.CheckUserMachineAccessAsync(
                _currentUserDataService.UserId.Value, key.MachinePhysicalAddress);

            // Monitor and playlist are loaded only after the access check, so a denied user
            // never reaches them.
            if (userHasAccess)
            {
                var monitor = await _unitOfWork.MonitorsRepository.GetOneAsync(key.MonitorHandler, key.MachinePhysicalAddress);
                if (monitor == null)
                {
                    throw new RecordNotFoundException(ExceptionMessagesWebConstants.MonitorNotFound);
                }
                // A monitor with no assigned playlist cannot be refreshed, so this is reported as
                // a missing record rather than sending an empty command.
                if (monitor.AssignedPlaylist == null)
                {
                    throw new RecordNotFoundException(ExceptionMessagesWebConstants.PlaylistNotFound);
                }
                var playlist = await _unitOfWork.PlaylistsRepository.GetOneAsync(monitor.AssignedPlaylist.Id);

                // ScreenId tells the machine which of its monitors to act on, since the whole
                // machine group receives the message.
                var command = new PlayerActionsCommandPackage()
                {
                    NotifyIconTitle = "Refresh",
                    NotifyIconText = $"Screen Id: {key.MonitorHandler}.",
                    ScreenId = key.MonitorHandler,
                    Playlist = playlist,
                    PlayerHandlingType = PlayerHandlingType.Refresh
                };

                // This send is not awaited, so the log line below records the dispatch, not
                // delivery or the player's reaction.
                _gatewayHubContext.Clients.Group(key.MachinePhysicalAddress).HandlePlaylist(command);
                _log.Info($"RefreshContent - Content was refreshed on the monitor " +
                          $"{key?.MachinePhysicalAddress} {key?.MonitorHandler} by user {_currentUserDataService.UserName.Value}");
            }
            else
            {
                // Throwing here also skips the snapshot-interval call below, so it only runs after
                // a successful send.
                throw new AccessRestrictedException(ExceptionMessagesWebConstants.NoAccessToScreen);
            }
            // For an int-backed enum, GetHashCode returns the member's numeric value, so the
            // client receives that number as text.
            await _gatewayHubContext.Clients.Group(key.MachinePhysicalAddress).SetTemporarySnapshotInterval(SnapshotIntervalTrigger.Playlist.GetHashCode().ToString());
        }

        public async Task PlayForward(MonitorKey monitorKey, string apiKey)
        {
            _log.Info($"PlayForward - Content is playing forward on the monitor {monitorKey?.MachinePhysicalAddress} {monitorKey?.MonitorHandler}");

            string userId;
            // An API key, when given, takes precedence over the session user, letting callers
            // without a signed-in session act as the key's owner.
            if (apiKey != null)
            {
                var user = await GetUserByApiKey(apiKey);
                userId = user.Id;
            }
            else
            {
                userId = _currentUserDataService.UserId.Value;
            }

            var userHasAccess = await _unitOfWork.MachinesRepository.CheckUserMachineAccessAsync(userId, monitorKey.MachinePhysicalAddress);

            if (userHasAccess)
            {
                // Unlike refresh, no playlist is attached or loaded, so a forward needs no monitor
                // lookup and never raises RecordNotFoundException.
                var command = new PlayerActionsCommandPackage()
                {
                    NotifyIconTitle = "Forwards",
                    NotifyIconText = $"Screen Id: {monitorKey.MonitorHandler}.",
                    ScreenId = monitorKey.MonitorHandler,
                    PlayerHandlingType = PlayerHandlingType.Forwards
                };
                _gatewayHubContext.Clients.Group(monitorKey.MachinePhysicalAddress).HandlePlaylist(command);
                _log.Info($"PlayForward - Content was played forward on the monitor {monitorKey?.MachinePhysicalAddress} {monitorKey?.MonitorHandler}");
            }
            else
            {
                throw new AccessRestrictedException(ExceptionMessagesWebConstants.NoAccessToScreen);
            }
            // This is the same temporary snapshot interval request as in RefreshContent, sent only
            // when access was granted.
            await _gatewayHubContext.Clients.Group(monitorKey.MachinePhysicalAddress).SetTemporarySnapshotInterval(SnapshotIntervalTrigger.Playlist.GetHashCode().ToString());
        }
    }
}
