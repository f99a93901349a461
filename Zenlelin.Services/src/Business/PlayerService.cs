/*
 * Sends player commands to display machines through a SignalR hub, addressing each machine's
 * clients by a group named after its physical address (or after a user for cache refreshes).
 * Playlist operations first change the monitor's stored assignment through the unit-of-work
 * repositories and then push a command package. Cleaning checks the current user's machine access
 * before anything is sent. API keys of the form "email:token" are resolved to users by checking
 * the token against the user's stored token hashes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using Zenlelin.Domain.Core.Common.MonitorKey;
using Zenlelin.Domain.Core.Constants;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.Enumerations;
using Zenlelin.Domain.Core.RealtimeInteraction.Enumerations;
using Zenlelin.Domain.Core.ViewModels.MonitorControlViewModels;
using Zenlelin.Domain.Core.ViewModels.PlaylistViewModels;
using Zenlelin.Infrastructure.Interfaces;
using Zenlelin.Models.RealTimeInteraction.CommandPackages;
using Zenlelin.Services.Constants;
using Zenlelin.Services.Interfaces;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Infrastructure;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using HubConnectionContext = Microsoft.AspNet.SignalR.Hubs.HubConnectionContext;
using Monitor = Zenlelin.Domain.Core.Entities.Monitor;

namespace Zenlelin.Services.Business
{
    public partial class PlayerService : IPlayerService
    {
        private readonly UserManager<ApplicationUser> _userManager;
        private readonly ICurrentUserDataService _currentUserDataService;
        /// <summary>
        /// Hub context whose group proxies are dynamic, so client method names such as
        /// HandlePlaylist or CleanMonitor are bound at runtime and not checked at compile time.
        /// </summary>
        private readonly IHubContext _gatewayHubContext;
        private readonly log4net.ILog _log;
        private readonly IUnitOfWork _unitOfWork;

        public PlayerService(UserManager<ApplicationUser> userManager, ICurrentUserDataService currentUserDataService, IHubContext gatewayHubContext, log4net.ILog log, IUnitOfWork unitOfWork)
        {
            _userManager = userManager;
            _currentUserDataService = currentUserDataService;
            _gatewayHubContext = gatewayHubContext;
            _log = log;
            _unitOfWork = unitOfWork;
        }

        /// <summary>
        /// The group name is the given user string, so every connection joined to that group is
        /// told its screen cache changed.
        /// </summary>
        public void RequestScreensRefresh(string user)
        {
            _gatewayHubContext.Clients.Group(user).ScreenCacheChanged();
        }

        /// <summary>
        /// The tag path runs only when no keys are passed and a tag id is given. For example, no
        /// keys with tag 5 goes to StartItemsOnMonitorTagAsync, while two keys with tag 5 go to
        /// StartAssignedPlaylistsAsync with the tag passed along.
        /// </summary>
        public async Task StartAssignedPlaylistAsync(int delay = default, int? monitorTagId = null, bool shouldWaitUntilAssigned = false, TimeSpan? timerInterval = null, params MonitorKey[] keys)
        {
            if (keys.Length == 0 && monitorTagId.HasValue)
            {
                await StartItemsOnMonitorTagAsync(monitorTagId.Value, timerInterval, delay, shouldWaitUntilAssigned);
            }
            else
            {
                await StartAssignedPlaylistsAsync(keys, timerInterval, delay, shouldWaitUntilAssigned, monitorTagId);
            }
        }

        /// <summary>
        /// Keys are first reduced to one per machine address, so for keys A/1 and A/2 only A/1 has
        /// its playlist cleared and receives a stop command.
        /// </summary>
        public async Task StopPlaylist(params MonitorKey[] keys)
        {
            var monitorKeysList = FilterMonitorsKeysByMachinePhysicalAddress(keys);

            foreach (var monitorKey in monitorKeysList)
            {
                // Passing null as the playlist clears the assignment before the monitor is read
                // back. The command then uses the stored handler and address.
                await _unitOfWork.MonitorsRepository.AssignPlaylistAsync(monitorKey.MonitorHandler, monitorKey.MachinePhysicalAddress, null);

                var monitor = await _unitOfWork.MonitorsRepository.GetOneAsync(monitorKey.MonitorHandler, monitorKey.MachinePhysicalAddress);

                var commandPackage = new PlayerActionsCommandPackage
                {
                    NotifyIconTitle = "Stop Playlist",
                    NotifyIconText = $"Screen Id: {monitor.MonitorHandler}.",
                    ScreenId = monitor.MonitorHandler,
                    PlayerHandlingType = PlayerHandlingType.Stop
                };
                // The stop command goes only to the group of the monitor's own machine.
                _gatewayHubContext.Clients.Group(monitor.MachinePhysicalAddress).HandlePlaylist(commandPackage);
            }
        }

        /// <summary>
        /// A null model is only logged. A set handler cleans that one monitor after an access
        /// check. With only an address, every monitor the repository returns for that machine is
        /// cleaned. With neither, "not found" is logged.
        /// </summary>
        public async Task CleanMonitor(CleanViewModel monitor)
        {
            _log.Info($"CleanMonitor - Playlist is cleaning from the monitor {monitor?.MachinePhysicalAddress} {monitor?.MonitorHandler} by user {_currentUserDataService.UserName.Value}");

            if (monitor != null)
            {
                if (monitor.MonitorHandler != null)
                {
                    // Access is checked per machine for the current user id; a denied request is
                    // logged and nothing is sent.
                    var checkPermission = await _unitOfWork.MachinesRepository.CheckUserMachineAccessAsync(_currentUserDataService.UserId.Value, monitor.MachinePhysicalAddress);

                    if (checkPermission)
                    {
                        _gatewayHubContext.Clients.Group(monitor.MachinePhysicalAddress).CleanMonitor(monitor.MonitorHandler);
                        _log.Info($"CleanMonitor - Playlist was cleaned from the monitor {monitor?.MachinePhysicalAddress} {monitor?.MonitorHandler} by user {_currentUserDataService.UserName.Value}");
                    }
                    else
                    {
                        string info = string.Format(ExceptionMessages.NoPermissionToTheScreen, _currentUserDataService.UserId.Value, monitor.MonitorHandler);
                        _log.InfoFormat(info);
                    }
                }
                else if (monitor.MachinePhysicalAddress != null)
                {
                    // Each monitor is checked on its own, so a denial is logged once per monitor
                    // on the machine.
                    var monitors = await _unitOfWork.MonitorsRepository.GetByMachineAsync(monitor.MachinePhysicalAddress);

                    if (monitors != null)
                    {
                        foreach (var mon in monitors)
                        {
                            var checkPermission = await _unitOfWork.MachinesRepository.CheckUserMachineAccessAsync(_currentUserDataService.UserId.Value, mon.MachinePhysicalAddress);

                            if (checkPermission)
                            {
                                _gatewayHubContext.Clients.Group(mon.MachinePhysicalAddress).CleanMonitor(mon.MonitorHandler);
                                _log.Info($"CleanMonitor - Playlist was cleaned from the monitor {monitor?.MachinePhysicalAddress} {monitor?.MonitorHandler} by user {_currentUserDataService.UserName.Value}");
                            }
                            else
                            {
                                string info = string.Format(ExceptionMessages.NoPermissionToTheScreenWithPhysicalAddress, _currentUserDataService.UserId.Value, mon.MachinePhysicalAddress,
                                    mon.MonitorHandler);
                                _log.InfoFormat(info);
                            }
                        }
                    }
                }
                else
                {
                    _log.InfoFormat(ExceptionMessages.MonitorsNotFound);
                }
            }
        }


        /// <summary>
        /// Wraps the address and handler in a MonitorKey and hands it, with the API key, to
        /// PlayForward.
        /// </summary>
        public async Task PlayForwardFromButtonAsync(string machinePhysicalAddress, string monitorHandler, string apiKey)
        {
            _log.Info($"PlayForwardFromButton - Content is playing forward on the monitor {machinePhysicalAddress} {monitorHandler}");

			var monitorKey = new MonitorKey() { MachinePhysicalAddress = machinePhysicalAddress, MonitorHandler = monitorHandler };

            await PlayForward(monitorKey, apiKey);
        }


        public Task PlayBackward(MonitorKey monitorKey)
        {
            return PlayBackwardAsync(monitorKey);
        }

        public Task HandleTimerOnPlaylistAsync(TimeSpan timerInterval, TimerAction timerAction, params MonitorKey[] keys)
        {
            return StartTimerOnPlaylistAsync(timerInterval, timerAction, keys);
        }

        /// <summary>
        /// GroupBy keeps groups in first-seen order and First takes the earliest key of each, so
        /// [A/1, B/1, A/2] becomes [A/1, B/1].
        /// </summary>
        private List<MonitorKey> FilterMonitorsKeysByMachinePhysicalAddress(MonitorKey[] monitorKeys)
        {
            return monitorKeys.GroupBy(mk => mk.MachinePhysicalAddress).Select(mk => mk.First()).ToList();
        }

        /// <summary>
        /// Same first-per-address reduction as above, applied to Monitor entities.
        /// </summary>
        private List<Monitor> FilterMonitorsKeysByMonitors(IEnumerable<Monitor> monitors)
        {
            return monitors.GroupBy(mk => mk.MachinePhysicalAddress).Select(mk => mk.First()).ToList();
        }

        /// <summary>
        /// Dispatched dynamically on the client proxy; the result is returned as the Task the
        /// caller awaits.
        /// </summary>
        private Task SetTemporarySnapshotInterval(dynamic machineGroup, string trigger)
        {
            return machineGroup.SetTemporarySnapshotInterval(trigger);
        }

        public async Task<ApplicationUser> GetUserByApiKey(string apiKey)
        {
            _log.Info($"GetUserByApiKey - Getting user by api key");

            var userName = apiKey.Split(':')[0];
            var password = apiKey.Substring(userName.Length + 1);

            var user = await _userManager.FindByEmailAsync(userName);

            if (user != null)
            {
                var userApiTokens = await _unitOfWork.UserRepository.GetUserApiTokensAsync(user.Id);

                // Access is granted if any one of the user's stored token hashes verifies against
                // the token. A null token list is rejected the same way as a list with no match.
                if (userApiTokens == null || !userApiTokens.Any(ut => _userManager.PasswordHasher.VerifyHashedPassword(ut.ApiTokenHash, password) == PasswordVerificationResult.Success))
                {
                    _log.Info($@"Failed login attempt for user {userName}. User does not exist");
                    throw new UnauthorizedAccessException();
                }
            }
            else
            {
                _log.Info($@"Failed login attempt for user {userName}. User does not exist");
                // An unknown email throws the same UnauthorizedAccessException as a wrong token.
                throw new UnauthorizedAccessException();
            }

            return user;
        }
    }
}
