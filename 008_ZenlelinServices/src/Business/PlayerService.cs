using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using Zenlelin.Common.Domain.Interfaces;
using Zenlelin.Domain.Core.Common.MonitorKey;
using Zenlelin.Domain.Core.Constants;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.Enumerations;
using Zenlelin.Domain.Core.ViewModels.MonitorControlViewModels;
using Zenlelin.Domain.Core.ViewModels.PlaylistViewModels;
using Zenlelin.Infrastructure.Interfaces;
using Zenlelin.Services.Constants;
using Zenlelin.Services.Interfaces;
using Zenlelin.Services.Mapping;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Infrastructure;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using HubConnectionContext = Microsoft.AspNet.SignalR.Hubs.HubConnectionContext;

namespace Zenlelin.Services.Business
{
    public partial class PlayerService : IPlayerService
    {
        private readonly UserManager<ApplicationUser> _userManager;
        private readonly ICurrentUserDataService _currentUserDataService;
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

        public void RequestScreensRefresh(string user)
        {
            _gatewayHubContext.Clients.Group(user).ScreenCacheChanged();
        }

        public async Task StartPlaylist(StartPlaylistViewModel model)
        {
            var user = _currentUserDataService.UserName.Value;
            var monitor = await _unitOfWork.MonitorsRepository.GetAsync(model.AssignedMonitorId);
            string userLogMessage = GetUserLogMessage(user);
            var monitorInfo = "for monitors " + monitor.MachinePhysicalAddress + " " + monitor.MonitorHandler;
            var playlistInfo = "playlistId: " + model.PlaylistId;

            _log.Info($"StartPlaylist - Starting playlist {playlistInfo} {monitorInfo} {userLogMessage}");

            var playlist = await _unitOfWork.PlaylistsRepository.GetToStartCueContent(model.PlaylistId);

            if (playlist.IsForcedToRepeat)
            {
                playlist.IsRepeatingForever = true;
                await _unitOfWork.PlaylistsRepository.UpdateAsync(playlist);
                await _unitOfWork.CompleteAsync();
            }

            if (model.IsForceRestart)
            {
                model.SwitchPlayerAppOn = true;
            }

            if (model.SwitchPlayerAppOn.GetValueOrDefault())
            {
                monitor.PlayerAppSwitchedOff = !model.SwitchPlayerAppOn;
                monitor.MediaPlayerActivity = MediaPlayerActivity.Started;
                await _unitOfWork.MonitorsRepository.UpdateAsync(monitor);
                await _unitOfWork.CompleteAsync();
            }

            var monitorModel = Mapper.Map<Monitor, MonitorModel>(monitor);

            ScreenConfiguration screenConfiguration;

            if (string.IsNullOrEmpty(monitor.ScreenConfiguration))
            {
                screenConfiguration = ScreenConfiguration.CreateNewConfiguration();
                monitor.ScreenConfiguration = JsonConvert.SerializeObject(screenConfiguration);
                await _unitOfWork.MonitorsRepository.UpdateAsync(monitor);
                await _unitOfWork.CompleteAsync();
            }
            else
            {
                screenConfiguration = JsonConvert.DeserializeObject<ScreenConfiguration>(monitor.ScreenConfiguration);
            }

            monitorModel.ScreenConfiguration = screenConfiguration;

            if (model.SwitchPlayer.GetValueOrDefault() && !(await _unitOfWork.MachinesRepository.CheckMachineConnectionStatus(monitor.MachinePhysicalAddress)))
            {
                _log.Error($"StartPlaylist - Player app is dsiconnected at the moment {monitorInfo}");
                throw new Exception(ExceptionMessages.PlayerAppIsDisconnected);
            }

            var monitors = await _unitOfWork.MonitorsRepository.GetMonitorsByHandlersAsync(playlist.AssignedMonitors.Split(','), playlist.MachinePhysicalAddress);

            foreach (var assignedMonitor in monitors)
            {
                if (assignedMonitor.PlaylistActivityStatus == PlaylistActivityStatus.Assigned)
                {
                    _log.Error($"StartPlaylist - Playlist is restricted to start because it is still assigned to another monitor. {playlistInfo} {monitorInfo} {userLogMessage}");
                    throw new Exception(ExceptionMessages.PlaylistIsAssignedToAnotherMonitor);
                }
            }

            if (model.SwitchPlayer.GetValueOrDefault())
            {
                if (await _unitOfWork.MachinesRepository.CheckMachineConnectionStatus(monitor.MachinePhysicalAddress))
                {
                    await _unitOfWork.PlaylistsRepository.StartAndAssignToMonitorAsync(playlist, monitor, monitorModel, user);
                }
                else
                {
                    _log.Error($"StartPlaylist - Player app is dsiconnected at the moment {monitorInfo}");
                    throw new Exception(ExceptionMessages.PlayerAppIsDisconnected);
                }
            }
            else
            {
                await _unitOfWork.PlaylistsRepository.AssignToMonitorAsync(playlist, monitor, monitorModel);
            }

            bool isDateCueContent = playlist.CueContentStatus == CueContentStatus.Date;

            if (model.IsForceRestart)
            {
                await _unitOfWork.PlaylistsRepository.StopPlaylistPlaying(new CleanViewModel() { MonitorHandler = playlist.AssignedMonitors, MachinePhysicalAddress = playlist.MachinePhysicalAddress });
                var cleanCommand = new
                {
                    CleanCommand = CleanCommand.Clean,
                    StartPlaylistCommand = StartPlaylistCommand.Start,
                    StopPlaylistCommand = StopPlaylistCommand.Stop,
                    Content = playlist,
                    monitorModel
                };
                _gatewayHubContext.Clients.Group(monitor.MachinePhysicalAddress).CleanVisualMonitor(monitor.MonitorHandler, JsonConvert.SerializeObject(cleanCommand));
            }

            else
            {
                var commandToSend = new
                {
                    StartPlaylistCommand = StartPlaylistCommand.Start,
                    monitorModel,
                    Content = playlist,
                    PlayerRequest = model.SwitchPlayer,
                    isDateCueContent
                };

                _gatewayHubContext.Clients.Group(monitor.MachinePhysicalAddress).StartModuleMonitor(monitor.MonitorHandler, JsonConvert.SerializeObject(commandToSend));
            }

            if (model.SwitchPlayerAppOn.GetValueOrDefault())
            {
                _gatewayHubContext.Clients.Group(monitor.MachinePhysicalAddress).SwitchOnPlayer(monitor.MonitorHandler);
            }

            _log.Info($"StartPlaylist - Playlist has started playing {playlistInfo} {monitorInfo} {userLogMessage}");
        }

        public async Task StartItemsOnMonitorFromButtonAsync(string machinePhysicalAddress, string apiKey, bool startLeadItem)
        {
            var user = await GetUserByApiKey(apiKey);
            var userLogMessage = string.Format(LogMessage.LogPart, user?.UserName);
            var monitors = await _unitOfWork.MonitorsRepository.GetByMachineAsync(machinePhysicalAddress);
            monitors = FilterMonitorsKeysByMonitors(monitors);

            _log.Info($"StartItemsOnMonitorFromButtonAsync - Starting playlist items {userLogMessage}");

            foreach (var monitor in monitors)
            {
                if (monitor.AssignedPlaylistId.HasValue && monitor.PlaylistActivityStatus == PlaylistActivityStatus.Assigned)
                {
                    var monitorModel = Mapper.Map<Monitor, MonitorModel>(monitor);
                    monitorModel.ScreenConfiguration = JsonConvert.DeserializeObject<ScreenConfiguration>(monitor.ScreenConfiguration);

                    var playlist = await _unitOfWork.PlaylistsRepository.GetToStartCueContent(monitor.AssignedPlaylistId.Value);

                    if (startLeadItem)
                    {
                        playlist.CueContentStatus = CueContentStatus.Cued;
                        playlist.PlaylistShowingStart = DateTimeOffset.Now;
                        playlist.LastPlayedMediaItemPlaylistInfo = null;
                        
                        await _unitOfWork.PlaylistsRepository.UpdateWithoutChangesAsync(playlist);
                    }

                    var commandToSend = new
                    {
                        StartPlaylistCommand = StartPlaylistCommand.Start,
                        monitorModel,
                        Content = playlist
                    };

                    _gatewayHubContext.Clients.Group(monitor.MachinePhysicalAddress)
                        .StartModuleMonitor(monitor.MonitorHandler, JsonConvert.SerializeObject(commandToSend));
                }
                else
                {
                    string info = string.Format(ExceptionMessages.UserStartEventForNotAssignedMonitor, _currentUserDataService.UserId.Value, monitor.MonitorHandler);
                    _log.InfoFormat(info);
                }
            }
        }

        public async Task StartItemsOnMonitorTagFromButtonAsync(int monitorTagId, string apiKey, bool startLeadItem)
        {
            var user = await GetUserByApiKey(apiKey);
            var userLogMessage = string.Format(LogMessage.LogPart, user?.UserName);
            var monitors = await _unitOfWork.MonitorsRepository.GetByMonitorTagIdAsync(monitorTagId);
            monitors = FilterMonitorsKeysByMonitors(monitors);

            _log.Info($"StartItemsOnMonitorTagFromButtonAsync - Starting playlist items {userLogMessage}");

            foreach (var monitor in monitors)
            {
                if (monitor.AssignedPlaylistId.HasValue && monitor.PlaylistActivityStatus == PlaylistActivityStatus.Assigned)
                {
                    var monitorModel = Mapper.Map<Monitor, MonitorModel>(monitor);
                    monitorModel.ScreenConfiguration = JsonConvert.DeserializeObject<ScreenConfiguration>(monitor.ScreenConfiguration);

                    var playlist = await _unitOfWork.PlaylistsRepository.GetToStartCueContent(monitor.AssignedPlaylistId.Value);

                    if (startLeadItem)
                    {
                        playlist.CueContentStatus = CueContentStatus.Cued;
                        playlist.PlaylistShowingStart = DateTimeOffset.Now;
                        playlist.LastPlayedMediaItemPlaylistInfo = null;

                        await _unitOfWork.PlaylistsRepository.UpdateWithoutChangesAsync(playlist);
                    }

                    var commandToSend = new
                    {
                        StartPlaylistCommand = StartPlaylistCommand.Start,
                        monitorModel,
                        Content = playlist
                    };

                    _gatewayHubContext.Clients.Group(monitor.MachinePhysicalAddress)
                        .StartModuleMonitor(monitor.MonitorHandler, JsonConvert.SerializeObject(commandToSend));
                }
                else
                {
                    string info = string.Format(ExceptionMessages.UserStartEventForNotAssignedMonitor, _currentUserDataService.UserId.Value, monitor.MonitorHandler);
                    _log.InfoFormat(info);
                }
            }
        }

        public async Task StartAssignedPlaylistAsync(int delay = default, int? monitorTagId = null, bool shouldWaitUntilAssigned = false, TimeSpan? timerInterval = null, params MonitorKey[] keys)
        {
            if (delay > 0)
            {
                await Task.Delay(delay);
            }

            var monitors = new List<Monitor>();

            if (keys.Length > 0)
            {
                var monitorKeysList = FilterMonitorsKeysByMachinePhysicalAddress(keys);

                foreach (var key in monitorKeysList)
                {
                    var monitor = await _unitOfWork.MonitorsRepository.GetAsync(key.MachinePhysicalAddress, key.MonitorHandler);

                    if (monitor != null)
                    {
                        monitors.Add(monitor);
                    }
                }
            }
            else
            {
                monitors.AddRange(await _unitOfWork.MonitorsRepository.GetByMonitorTagIdAsync(monitorTagId.GetValueOrDefault()));
            }

            var monitorsModelsTasks = monitors.Select(async monitor =>
            {
                var monitorDto = Mapper.Map<Monitor, MonitorModel>(monitor);
                monitorDto.AssignedPlaylistId = monitor.AssignedPlaylistId;
                monitorDto.ScreenConfiguration = JsonConvert.DeserializeObject<ScreenConfiguration>(monitor.ScreenConfiguration);

                if (monitor.AssignedPlaylistId.HasValue)
                {
                    monitorDto.Playlist = await _unitOfWork.PlaylistsRepository.GetToStartCueContent(monitor.AssignedPlaylistId.Value);
                }

                return monitorDto;
            });

            var monitorsModels = await Task.WhenAll(monitorsModelsTasks);
            var playlistIdsGroups = monitorsModels.Where(mm => mm.AssignedPlaylistId.HasValue).GroupBy(m => new { m.AssignedPlaylistId, m.MachinePhysicalAddress });

            foreach (var playlistIdsGroup in playlistIdsGroups)
            {
                if (shouldWaitUntilAssigned)
                {
                    await this.HandleTimerOnPlaylistAsync(timerInterval.Value, TimerAction.Stop, keys);
                }

                var monitorDtos = monitorsModels.Where(m => m.AssignedPlaylistId == playlistIdsGroup.Key.AssignedPlaylistId && m.MachinePhysicalAddress == playlistIdsGroup.Key.MachinePhysicalAddress)
                    .ToDictionary(k => k.MonitorHandler);

                var playlist = playlistIdsGroup.First().Playlist;

                playlist.PlaylistShowingStart = DateTimeOffset.Now.Subtract(playlist.ElapsedCueContent);

                var montitorsMap = JsonConvert.SerializeObject(monitorDtos);

                var commandToSend = new
                {
                    StartPlaylistCommand = StartPlaylistCommand.Start,
                    monitorModels = montitorsMap,
                    Content = playlist,
                    isDateCueContent = playlist.CueContentStatus == CueContentStatus.Date
                };

                _gatewayHubContext.Clients.Group(playlistIdsGroup.Key.MachinePhysicalAddress).StartModuleMonitor(playlistIdsGroup.Key.AssignedPlaylistId, JsonConvert.SerializeObject(commandToSend));
            }
        }

        public async Task StopPlaylist(params MonitorKey[] keys)
        {
            var monitorKeysList = FilterMonitorsKeysByMachinePhysicalAddress(keys);

            foreach (var monitorKey in monitorKeysList)
            {
                await _unitOfWork.PlaylistsRepository.UnassignAllPlaylistsFromMonitorsAsync(monitorKey.MachinePhysicalAddress, monitorKey.MonitorHandler);

                var monitor = await _unitOfWork.MonitorsRepository.GetAsync(monitorKey.MachinePhysicalAddress, monitorKey.MonitorHandler);
                monitor.AssignedPlaylistId = null;
                monitor.PlaylistActivityStatus = null;
                await _unitOfWork.CompleteAsync();
                var monitorModel = new MonitorModel();
                var monitorsToAssign = Mapper.Map<MonitorModel>(monitor);
                monitorsToAssign.ScreenConfiguration = JsonConvert.DeserializeObject<ScreenConfiguration>(monitor.ScreenConfiguration);
                monitorModel.ScreenConfiguration = monitorsToAssign.ScreenConfiguration;

                var cleanCommand = new
                {
                    CleanCommand = CleanCommand.Clean,
                    StartPlaylistCommand = StartPlaylistCommand.Start,
                    StopPlaylistCommand = StopPlaylistCommand.Stop,
                    Content = new Playlist {Id = -1, Name = string.Empty},
                    monitorModel
                };
                _gatewayHubContext.Clients.Group(monitor.MachinePhysicalAddress).CleanVisualMonitor(monitor.MonitorHandler, JsonConvert.SerializeObject(cleanCommand));
            }
        }

        public async Task CleanMonitor(CleanViewModel monitor)
        {
            _log.Info($"CleanMonitor - Playlist is cleaning from the monitor {monitor?.MachinePhysicalAddress} {monitor?.MonitorHandler} by user {_currentUserDataService.UserName.Value}");

            if (monitor != null)
            {
                if (monitor.MonitorHandler != null)
                {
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

        public async Task RefreshContent(MonitorKey key)
        {
            _log.Info($"RefreshContent - Content is refreshing on the monitor {key.MachinePhysicalAddress} {key.MonitorHandler}");
            _gatewayHubContext.Clients.Group(key.MachinePhysicalAddress).RefreshContent(key.MonitorHandler);
        }

        public async Task PlayForward(MonitorKey monitorKey, string apiKey = null)
        {
            _log.Info($"PlayForward - Content is playing forward on the monitor {monitorKey.MachinePhysicalAddress} {monitorKey.MonitorHandler}");

            if (apiKey is null)
            {
            _gatewayHubContext.Clients.Group(monitorKey.MachinePhysicalAddress).PlayForward(monitorKey.MonitorHandler);
            }
            else
            {
                var user = await GetUserByApiKey(apiKey);
                var userLogMessage = string.Format(LogMessage.LogPart, user?.UserName);

                _gatewayHubContext.Clients.Group(monitorKey.MachinePhysicalAddress).PlayForward(monitorKey.MonitorHandler);
            }
        }

        public async Task PlayForwardFromButtonAsync(string machinePhysicalAddress, string monitorHandler, string apiKey)
        {
            _log.Info($"PlayForwardFromButton - Content is playing forward on the monitor {machinePhysicalAddress} {monitorHandler}");

			var monitorKey = new MonitorKey() { MachinePhysicalAddress = machinePhysicalAddress, MonitorHandler = monitorHandler };

            await PlayForward(monitorKey, apiKey);
        }

        public async Task PlayBackward(MonitorKey monitorKey)
        {
            _log.Info($"PlayBackward - Content is playing backward on the monitor {monitorKey.MachinePhysicalAddress} {monitorKey.MonitorHandler}");
            _gatewayHubContext.Clients.Group(monitorKey.MachinePhysicalAddress).PlayBackward(monitorKey.MonitorHandler);
        }

        public async Task StartPlaylistOnAllAssignedMonitors(int playlistId)
        {
            var key = await _unitOfWork.PlaylistsRepository.GetMonitorKeyByPlaylistAsync(playlistId);
            _gatewayHubContext.Clients.Group(key.MachinePhysicalAddress).StartCurrentPlaylist(playlistId);
        }

        public async Task StopPlaylistsOnAllAssignedMonitorsAsync(IEnumerable<int> playlistsIds)
        {
            foreach (var playlistId in playlistsIds)
            {
                var key = await _unitOfWork.PlaylistsRepository.GetMonitorKeyByPlaylistAsync(playlistId);
                _gatewayHubContext.Clients.Group(key.MachinePhysicalAddress).StopCurrentPlaylist(playlistId);
            }
        }

        public async Task HandleTimerOnPlaylistAsync(TimeSpan timerInterval, TimerAction timerAction, params MonitorKey[] keys)
        {
            var monitorKeysList = FilterMonitorsKeysByMachinePhysicalAddress(keys);

            foreach (var monitorKey in monitorKeysList)
            {
                var monitor = await _unitOfWork.MonitorsRepository.GetAsync(monitorKey.MachinePhysicalAddress, monitorKey.MonitorHandler);

                if (monitor != null && monitor.AssignedPlaylistId.HasValue)
                {
                    var playlist = await _unitOfWork.PlaylistsRepository.GetAsync(monitor.AssignedPlaylistId.GetValueOrDefault(0));

                    int currentIndex = 0;

                    if (playlist.LastPlayedMediaItemPlaylistInfo != null)
                    {
                        var lastIndexInfo = JsonConvert.DeserializeObject<LastMediaItemInfo>(playlist.LastPlayedMediaItemPlaylistInfo);

                        var playlistItemsByMonitorSize = await _unitOfWork.PlaylistsRepository
                            .GetAllMediaItemsForMonitorInPlaylist(playlist, monitor.ScreenConfiguration, monitor.ScreenSize.ScreenSizeType);

                        if (playlistItemsByMonitorSize?.Length > 0)
                        {
                            if (lastIndexInfo.Index + 1 < playlistItemsByMonitorSize.Length)
                            {
                                currentIndex = lastIndexInfo.Index + 1;
                            }
                        }
                    }

                    var playlistItem = int.TryParse(playlist.LastPlayedMediaItemIds, out int plId) ? playlist.MediaPlaylist.MediaPlaylistItem.FirstOrDefault(pi => pi.MediaItemId == plId) : playlist.MediaPlaylist.MediaPlaylistItem.FirstOrDefault(pi => pi.MediaItemId == playlist.MediaPlaylist.MediaPlaylistItem.FirstOrDefault()?.MediaItemId);

                    if (timerAction == TimerAction.Start)
                    {
                        var elapsedTime = playlist.ElapsedCueContent;
                        playlist.ElapsedCueContent = elapsedTime + timerInterval;
                    }

                    if (playlistItem != null && (playlist.AllVideosSoundTurnedOff ||
                                                 ((playlistItem.MediaItem?.MediaItemType == MediaItemType.Video || playlistItem.TemplateId.HasValue) && playlistItem.SoundVolume == 0)))
                    {
                        playlist.CountdownData = Mapper.Map<Playlist, PlaylistModel>(playlist).ToNewCountdownData(currentIndex);
                    }
                    else
                    {
                        playlist.CountdownData = null;
                    }

                    await _unitOfWork.CompleteAsync(playlist.Id);
                }
            }
        }

        private List<MonitorKey> FilterMonitorsKeysByMachinePhysicalAddress(MonitorKey[] monitorKeys)
        {
            return monitorKeys.GroupBy(mk => mk.MachinePhysicalAddress).Select(mk => mk.First()).ToList();
        }

        private List<Monitor> FilterMonitorsKeysByMonitors(IEnumerable<Monitor> monitors)
        {
            return monitors.GroupBy(mk => mk.MachinePhysicalAddress).Select(mk => mk.First()).ToList();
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

                if (userApiTokens == null || !userApiTokens.Any(ut => _userManager.PasswordHasher.VerifyHashedPassword(ut.ApiTokenHash, password) == PasswordVerificationResult.Success))
                {
                    _log.Info($@"Failed login attempt for user {userName}. User does not exist");
                    throw new UnauthorizedAccessException();
                }
            }
            else
            {
                _log.Info($@"Failed login attempt for user {userName}. User does not exist");
                throw new UnauthorizedAccessException();
            }

            return user;
        }
    }
}
