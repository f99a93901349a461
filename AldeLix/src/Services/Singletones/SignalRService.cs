using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using log4net;
using Zenlelin.Common.Domain.Models;
using Zenlelin.Common.Domain.Models.MonitorModels;
using Zenlelin.Common.Domain.Models.RemoteDesktopModels;
using Zenlelin.Common.Domain.Models.WallsModels;
using Zenlelin.Domain.Core.Constants.Desktop;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.Enumerations;
using Zenlelin.Domain.Core.RealtimeInteraction.LocalDataModels;
using Zenlelin.Domain.Core.ViewModels;
using Zenlelin.Domain.Core.ViewModels.AdbViewModels;
using Zenlelin.Domain.Core.ViewModels.LauncherViewModels;
using AldeLix.CommandPackageEntities;
using AldeLix.Helpers;
using AldeLix.DraroLio;
using AldeLix.DraroLio.Info_classes;
using AldeLix.DraroLio.ScreenManager;
using AldeLix.DraroLio.Util;
using AldeLix.DraroLio.Util.Exceptions;
using AldeLix.Services.Auth;
using AldeLix.Services.ClientControl;
using AldeLix.Services.RemoteControl;
using AldeLix.Services.Singletones.SettingsService;
using AldeLix.Walls.Helpers;
using AldeLix.Walls.Managers;
using Microsoft.AspNet.SignalR.Client;
using System.Net.Http;
using System.Text;
using Zenlelin.Common.Domain.Enums;
using AldeLix.DraroLio.SystemManagement;

namespace AldeLix.Services.Singletones
{
    public class SignalRService
    {
        #region Fields

        public static SignalRService Connection
        {
            get
            {
                lock (padlock)
                {
                    return instance ?? (instance = new SignalRService());
                }
            }
        }

        public SignalRService()
        {
        }

        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static SignalRService instance;
        private static readonly object padlock = new object();
        private static bool isDisconnect = false;
        private HubConnection hubConnection;
        private IHubProxy proxy;

        private readonly object _splashLock = new object();

        #endregion

        public event SignalRCommandEventHandler OnCommandStarted;
        public event SignalRConnectionFalls OnConnectionFalls;
        public event EventHandler ExitClicked;

        public bool ConnectionExists => this.hubConnection != null;

        #region Methods

        public bool Init(bool isTemporaryLogin = false)
        {
            isDisconnect = false;
            if (!isTemporaryLogin)
            {
                OnCommandStarted.Invoke(new SignalRCommandEventArgs
                {
                    Title = DesktopConstants.LookingForGateway,
                    Message = DesktopConstants.PleaseWait,
                    Delay = 300
                });
            }

            var urlBuilder = new UriBuilder
            {
                Scheme = SettingsService.SettingsService.Instance.Config.UseHttpsConnection ? Uri.UriSchemeHttps : Uri.UriSchemeHttp,
                Host = SettingsService.SettingsService.Instance.Config.GatewayIp,
                Port = SettingsService.SettingsService.Instance.Config.GatewayPort,
                Path = SettingsService.SettingsService.Instance.Config.SignalRPath
            };

            var authService = new TokenManager();
            var token = authService.Token;

            var queryString = new Dictionary<string, string>()
            {
                {"access_token", token}
            };

            hubConnection = new HubConnection(urlBuilder.ToString(), queryString);

            var clientCertificate = CertificateHelper.GetClientCertificate();

            if (SettingsService.SettingsService.Instance.Config.UseHttpsConnection && clientCertificate != null)
            {
                try
                {
                    if (clientCertificate.PrivateKey != null)
                    { 
                        hubConnection.AddClientCertificate(clientCertificate);
                    }
                }
                catch
                {
                    // Ignore
                }
            }

            this.proxy = hubConnection.CreateHubProxy(SettingsService.SettingsService.Instance.Config.HubName);
            RemoteControlService.Proxy = this.proxy;

            var connected = false;
            hubConnection.Start().ContinueWith(task =>
            {
                connected = !task.IsFaulted;

                if (!task.IsFaulted) 
                {
                    return;
                }

                Exception ex = task.Exception;

                while (ex is AggregateException && ex.InnerException != null)
                {
                    ex = ex.InnerException;
                }

                if (ex is UnauthorizedAccessException ||
                    ex is HttpClientException httpClientException && (int)httpClientException.Response.StatusCode == 401)
                {
                    _logger.Error("Unauthorized access exception while building SignalR connection");
                    throw new UnauthorizedResponseException(ExceptionMessagesDesktopConstants.UnauthorizedAccessExceptionWhileBuildingSignalRConnection, ex);
                }

            }).Wait();

            hubConnection.Closed += () => { OnClose(); };

            return connected;
        }

        public void TemporaryRegisterMachine(string key)
        {
            this.proxy.Invoke(SignalRApiConstants.RegisterToTemporaryGroup, key).ContinueWith(task =>
            {
                if (task.IsFaulted)
                {
                    var ex = task.Exception;
                    _logger.Error($"Error while registering machine to temporary group with SignalR hub: {ex}");
                }
            }).Wait();

            this.proxy.On<string, string, string, int?>(SignalRApiConstants.ConnectDevice, async (userName, locationName, privateKey, categoryId) =>
            {
                await SystemManager.ConnectDevice(userName, locationName, privateKey, categoryId);
                Disconnect();
            });
        }

        public void RegisterMachine()
        {
            var loc = SettingsService.SettingsService.Instance.Config.LocationName;
            string clientVersion;
            try
            {
                clientVersion = ClientService.GetClientVersion();
            }
            catch (Exception ex)
            {
                _logger.Error($"{nameof(ClientService.GetClientVersion)} - ${ex}");
                clientVersion = $"v{Assembly.GetExecutingAssembly().GetName().Version}";
            }

            var machine = new Machine
            {
                PhysicalAddress = PhysicalAddressHelper.GetLocalPhysicalAddress(),
                Version = "v " + Assembly.GetExecutingAssembly().GetName().Version,
                Title = loc ?? "Untitled",
                HostName = System.Net.Dns.GetHostName(),
                IpAddress = GetIpAddress(),
                Monitors = ScreenManager.ScreenInfoList.Select(screen => new Monitor
                {
                    MachinePhysicalAddress = PhysicalAddressHelper.GetLocalPhysicalAddress(),
                    MonitorHandler = screen.ScreenID,
                    MonitorTitle = screen.Name,
                    DesktopVersion = clientVersion,
                    IsPrimary = screen.IsPrimaryScreen,
                    StartOptions = screen.StartOptions,
                    IdAssignedPlaylist = screen.AssignedPlaylist?.Id,
                    ScreenUniqueId = screen.ScreenUniqueID,
                    DuplicatedDeviceId = screen.DuplicatedScreenDeviceId
                }).ToList()
            };

            //connect machine
            proxy.Invoke(SignalRApiConstants.RegisterToDesktopMachineGroup, machine).ContinueWith(task =>
            {
                if (task.IsFaulted)
                {
                    var ex = task.Exception;
                    _logger.Error($"Error while registering machine with SignalR hub: {ex}");
                }
            }).Wait();

            proxy.On<string>(SignalRApiConstants.ReadServerMessage, ack =>
            {
                OnCommandStarted.Invoke(new SignalRCommandEventArgs
                {
                    Title = DesktopConstants.GatewayMessage,
                    Message = ack,
                    Delay = 5
                });
            });

            proxy.On<ChangeScreenCommandPackage>(SignalRApiConstants.ChangeScreen, c =>
            {
                StartCommand(c);
            });

            proxy.On<UpdatePlaylistCommandPackage>(SignalRApiConstants.PlaylistChanged, c =>
            {
                StartCommand(c);
            });

            proxy.On<PlayerActionsCommandPackage>(SignalRApiConstants.HandlePlaylist, c =>
            {
                StartCommand(c);
            });

            proxy.On<string>(SignalRApiConstants.StopContent, ScreenManager.StopContentOnScreen);

            proxy.On<string[]>(SignalRApiConstants.CleanMonitors, CleanAllScreens);

            proxy.On<string>(SignalRApiConstants.CleanMonitor, ScreenManager.StopAllAppsOnScreen);

            proxy.On<string>(SignalRApiConstants.FetchLocalData, SendLocalDataAsync);

            proxy.On<string[], bool>(SignalRApiConstants.EnableIdentifyScreens, EnableIdentifyScreens);

            proxy.On(SignalRApiConstants.DisableIdentifyScreens, DisableIdentifyScreens);

            proxy.On<ScheduleActionsCommandPackage>(SignalRApiConstants.ScheduleUpdated, c =>
            {
                StartCommand(c);
            });

            proxy.On<string>(SignalRApiConstants.ReloginDesktop, c =>
            {
                OnCommandStarted.Invoke(new SignalRCommandEventArgs
                {
                    Title = DesktopConstants.Unauthorized,
                    Message = c,
                    Delay = 300
                });
                SetupService.ReLogin(true);
            });

            proxy.On(SignalRApiConstants.UpdateToken, () =>
            {
                SetupService.UpdateToken();
            });

            proxy.On<string, string>("DownloadFileFromLink", DownloadFileFromLink);

            proxy.On(SignalRApiConstants.CheckTokenAfterImportNewBackup, () =>
            {
                bool valid = SetupService.Instance.IsTokenValid();

                if (!valid)
                {
                    SetupService.ReLogin(true);
                }
            });

            proxy.On(SignalRApiConstants.ShutDown, () =>
            {
                ClientService.ShutDown();
            });

            proxy.On(SignalRApiConstants.Restart, () =>
            {
                ClientService.Restart();
            });

            proxy.On<MachineSchedule>(SignalRApiConstants.SetMachineSchedule, async (machineSchedule) =>
            {
                await ClientService.SetMachineScheduleAsync(machineSchedule);
            });

            proxy.On(SignalRApiConstants.GetScheduleData, async (c) =>
            {
                var agentJsonSchedule = ClientService.GetSchedule();
                var schedule = new JavaScriptSerializer().Deserialize<string>(agentJsonSchedule);
                var content = new StringContent(schedule, Encoding.UTF8, "application/json");
                await ServerInteractionProvider.GetScheduleData(content, c);
            });

            proxy.On<string, ClientInstallerSources, string>(SignalRApiConstants.UpdateClient, async (serverVersion, sourceType, source) =>
            {
                await SystemManager.UpdateClientAsync(serverVersion, sourceType, source);
            });

            proxy.On<string>(SignalRApiConstants.RenameLocationAsync, async (locationName) =>
            {
                await SystemManager.RenameLocationAsync(locationName);
            });
            proxy.On(SignalRApiConstants.RelaunchAldeLix, () =>
            {
                SystemManager.RelaunchAldeLix();
            });

            proxy.On(SignalRApiConstants.DownloadLogs, () =>
            {
                SystemManager.DowloadLogs();
            });

            proxy.On<string>(SignalRApiConstants.SetTemporarySnapshotInterval, (data) =>
            {
                SystemManager.SetTemporarySnapshotIntervalData(data);
            });

            proxy.On<string>(SignalRApiConstants.GetMachineData, async c =>
            {
                var agentJsonData = ClientService.GetData();
                var agentData = new JavaScriptSerializer().Deserialize<string>(agentJsonData) ?? SystemManager.GetClientData();
                try
                {
                    var content = new StringContent(agentData, Encoding.UTF8, "application/json");
                    await ServerInteractionProvider.GetMachineData(content, c);
                }
                catch (ArgumentNullException e)
                {
                    await ServerInteractionProvider.ReportErrorAsync(DesktopConstants.RenmeMexServiceIsNotRunningMessage, null, null, ErrorType.ServiceError);
                    OnCommandStarted.Invoke(new SignalRCommandEventArgs
                    {
                        Title = DesktopConstants.ErrorMessage,
                        Message = DesktopConstants.RenmeMexServiceIsNotRunningMessage,
                        ToolTipIcon = ToolTipIcon.Error,
                        Delay = 300
                    });
                    _logger.Error(DesktopConstants.ErrorMessage + " " + DesktopConstants.RenmeMexServiceIsNotRunningMessage + PhysicalAddressHelper.GetLocalPhysicalAddress());
                }
            });

            proxy.On<UpdateMonitorImageResolution, bool>(SignalRApiConstants.ChangeScreenImageResolution, ScreenManager.ChangeScreenImageResolution);
            proxy.On<IEnumerable<string>>(SignalRApiConstants.ResetScreensImageResolution, ScreenManager.ResetScreensImageResolution);

            proxy.On(SignalRApiConstants.LicenseActivated, ServerInteractionProvider.CloseMessageBox);

            proxy.On<string, 
                int?, 
                int?, 
                int?>(SignalRApiConstants.SetRefreshRate, ScreenManager.ChangeImageRefreshRateInterval);

            proxy.On<string>(SignalRApiConstants.GetWindowsPreviewInfoAsync, async (userId) =>
            {
                await ActiveWindowsManager.SendWindowsPreviewInfoAsync(userId);
            });

            OnCommandStarted.Invoke(new SignalRCommandEventArgs
            {
                Title = DesktopConstants.ConnectedToGateway,
                Message = $"{SettingsService.SettingsService.Instance.Config.GatewayIp}:{SettingsService.SettingsService.Instance.Config.GatewayPort}"
            });

            this.RegisterRemoteControlSignalR();
            this.RegisterWallsSignalR();
            this.RegisterAdbSignalR();
        }


        private void CleanAllScreens(string[] monitorHandlers)
        {
            foreach (var monitorHandler in monitorHandlers)
            {
                ScreenManager.StopAllAppsOnScreen(monitorHandler);
            }
        }

        private void DownloadFileFromLink(string url, string downloadPath)
        {
            using (var myWebClient = new System.Net.WebClient())
            {
                myWebClient.DownloadFile(url, downloadPath);
            }
        }

        private void EnableIdentifyScreens(string[] screens, bool showScreenNameOnly)
        {
            lock (_splashLock)
            {
                foreach (var screenInfo in ScreenManager.ScreenInfoList)
                {
                    if (!screens.Contains(screenInfo.ScreenID))
                    {
                        continue;
                    }

                    if (screenInfo.SplashIsOpen)
                    {
                        screenInfo.UpdateSplash(showScreenNameOnly);
                    }
                    else
                    {
                        screenInfo.ShowSplashNameId(showScreenNameOnly);
                    }
                }
            }
        }

        private void DisableIdentifyScreens()
        {
            lock (_splashLock)
            {
                foreach (var screenInfo in ScreenManager.ScreenInfoList)
                {
                    if (screenInfo.SplashIsOpen)
                    {
                        screenInfo.KillSplashNameId();
                    }
                }
            }
        }

        private void RegisterRemoteControlSignalR()
        {
            this.proxy.On<string, int, int, bool>(
                SignalRApiConstants.ConnectToDesktopForRemoteControl,
                (monitorHandler, showAreaHeight, showAreaWidth, isConnect) =>
                    {
                        RemoteControlService.ConnectToRemoteDesktop(monitorHandler, showAreaHeight, showAreaWidth, isConnect);
                    });

            this.proxy.On<int, int, bool, string>(SignalRApiConstants.SetCursorPosition,
                (XMousePos, YMousePos, IsHold, monitorHandler) =>
                    {
                        RemoteControlService.SetCursorPosition(XMousePos, YMousePos, IsHold, monitorHandler);
                    });

            this.proxy.On<ClickType, int, int>(SignalRApiConstants.SetClickEvent,
                (clickType, column, row) =>
                    {
                        RemoteControlService.SetClickEvent(clickType, column, row);
                    });
            this.proxy.On<int>(SignalRApiConstants.SetScrollEvent,
                (scroll) =>
                    {
                        RemoteControlService.SetScrollEvent(scroll);
                    });
            this.proxy.On<int>(SignalRApiConstants.SetScrollEventHorizontal,
                (scroll) =>
                    {
                        RemoteControlService.SetScrollEventHorizontal(scroll);
                    });
            this.proxy.On<int, ShortcutKey>(SignalRApiConstants.SetKeyCode,
                (keyCode, isVirtual) =>
                    {
                        RemoteControlService.SetKeyCode(keyCode, isVirtual);
                    });
        }

        private void RegisterAdbSignalR()
        {
            this.proxy.On<string, string>(SignalRApiConstants.AdbGetConnectedDevices, async (userId, physicalAddress) =>
            {
                await AdbSignalRInteractionManager.AdbGetConnectedDevices(userId, physicalAddress);
            });

            this.proxy.On<string, string>(SignalRApiConstants.AdbEnableWirelessAccess, async (userId, device) =>
            {
                await AdbSignalRInteractionManager.AdbEnableWirelessAccess(userId, device);
            });

            this.proxy.On<string, string>(SignalRApiConstants.AdbConnectDevice, async (userId, ipadress) =>
            {
                await AdbSignalRInteractionManager.AdbConnectDevice(userId, ipadress);
            });

            this.proxy.On<string, string>(SignalRApiConstants.AdbDisconnectDevice, async (userId, ipadress) =>
            {
                await AdbSignalRInteractionManager.AdbDisconnectDevice(userId, ipadress);
            });

            this.proxy.On<string, string>(SignalRApiConstants.AdbStartSpacedesk, async (userId, ipadress) =>
            {
                await AdbSignalRInteractionManager.AdbStartSpacedesk(userId, ipadress);
            });

            this.proxy.On<string, string>(SignalRApiConstants.AdbStopSpacedesk, async (userId, ipadress) =>
            {
                await AdbSignalRInteractionManager.AdbStopSpacedesk(userId, ipadress);
            });

            this.proxy.On<string, string>(SignalRApiConstants.AdbRestartSpacedesk, async (userId, ipadress) =>
            {
                await AdbSignalRInteractionManager.AdbRestartSpacedesk(userId, ipadress);
            });

            this.proxy.On<string, string>(SignalRApiConstants.AdbRebootDevice, async (userId, ipadress) =>
            {
                await AdbSignalRInteractionManager.AdbRebootDevice(userId, ipadress);
            });

            this.proxy.On<string, string, string>(SignalRApiConstants.AdbReconnectDevice, async (userId, ipadress, deviceKey) =>
            {
                await AdbSignalRInteractionManager.AdbReconnectDevice(userId, ipadress, deviceKey);
            });

            this.proxy.On<string, List<string>, bool>(SignalRApiConstants.AdbUpdateSpacedesk, async (userId, ipaddresses, isDefault) =>
            {
                await AdbSignalRInteractionManager.AdbUpdateSpacedesk(userId, ipaddresses, isDefault);
            });

            this.proxy.On<string, string>(SignalRApiConstants.AdbGetSpacedeskConfiguration, async (userId, ipadress) =>
            {
                await AdbSignalRInteractionManager.AdbGetSpacedeskConfiguration(userId, ipadress);
            });

            this.proxy.On<string, string, string>(SignalRApiConstants.AdbUpdateSpacedeskConfiguration, async (userId, ipadress, configFile) =>
            {
                await AdbSignalRInteractionManager.AdbUpdateSpacedeskConfiguration(userId, ipadress, configFile);
            });

            this.proxy.On<string, string, string, string, Guid, string>(SignalRApiConstants.AdbUpdateDefaultSpacedeskConfiguration, async (userId, ipadress, serverIp, configFile, deviceKey, encodingType) =>
            {
                await AdbSignalRInteractionManager.AdbUpdateDefaultSpacedeskConfiguration(userId, ipadress, serverIp, configFile, deviceKey, encodingType);
            });

            this.proxy.On<string, List<string>, string, string, List<Guid>, string>(SignalRApiConstants.AdbUpdateMultipleSpacedeskConfiguration, async (userId, devicesIp, serverIp, configFile, deviceKeys, encodingType) =>
            {
                await AdbSignalRInteractionManager.AdbUpdateMultipleSpacedeskConfiguration(userId, devicesIp, serverIp, configFile, deviceKeys, encodingType);
            });

            this.proxy.On<string, string, string, List<UpdateConfigurationDeviceViewModel>, string>(SignalRApiConstants.AdbUpdateSpacedeskConfigurationForAllDevices, async (userId, serverIp, configFile, devices, encodingType) =>
            {
                await AdbSignalRInteractionManager.AdbUpdateSpacedeskConfigurationForAllDevices(userId, serverIp, configFile, devices, encodingType);
            });

            this.proxy.On<string, string>(SignalRApiConstants.AdbGetSpacedeskStatus, async (userId, ipadress) =>
            {
                await AdbSignalRInteractionManager.AdbGetSpacedeskStatus(userId, ipadress);
            });

            this.proxy.On<string, string>(SignalRApiConstants.AdbGetLocalIpAddress, async (userId, physicalAddress) =>
            {
                await AdbSignalRInteractionManager.AdbGetLocalIpAddress(userId, physicalAddress);
            });

            this.proxy.On<string, string>(SignalRApiConstants.AdbGetClientInfo, async (userId, machineTitle) =>
            {
                await AdbSignalRInteractionManager.AdbGetClientInfo(userId, machineTitle);
            });

            proxy.On<string, string>(SignalRApiConstants.AdbCheckDeviceAvailable, async (userId, ipadress) =>
            {
                await AdbSignalRInteractionManager.AdbCheckDeviceAvailable(userId, ipadress);
            });

            proxy.On<string, List<string>>(SignalRApiConstants.AdbRemoveDeviceKeysDuplicates, async (userId, deviceKeys) =>
            {
                await AdbSignalRInteractionManager.AdbRemoveDeviceKeysDuplicates(userId, deviceKeys);
            });
        }

        private void RegisterWallsSignalR()
        {
            this.proxy.On<string>(SignalRApiConstants.RecognizeWallsApplication, async (userId) => await WallsSignalRInteractionManager.RecognizeWallsApplicationAsync(userId));

            this.proxy.On(SignalRApiConstants.StartPresetPackageCreation, async (userId) =>
            {
                await WallsSignalRInteractionManager.StartPresetPackageCreationAsync(userId);
            });

            this.proxy.On(SignalRApiConstants.RefreshPreset, async (userId) =>
            {
                await WallsSignalRInteractionManager.RefreshPresetAsync(userId);
            });

            this.proxy.On<string, 
                string, 
                int>(SignalRApiConstants.ApplyPresetOnMachine, async (presetJson, userId, callCount) =>
            {
                await WallsSignalRInteractionManager.ApplyPresetAsync(presetJson, userId, callCount);
            });

            this.proxy.On<MonitorAdjustment>(SignalRApiConstants.ApplyMonitorAdjustment, async (monitorAdjustment) =>
            {
                await WallsSignalRInteractionManager.ApplyMonitorAdjustmentAsync(monitorAdjustment);
            });

            this.proxy.On<Wall>(SignalRApiConstants.CalibrateWall, async (wall) =>
            {
                await WallsSignalRInteractionManager.CalibrateWallAsync(wall);
            });

            this.proxy.On(SignalRApiConstants.TurnOnScreensIdentification, async () =>
            {
                await WallsSignalRInteractionManager.TurnOnScreenIdentificationAsync();
            });

            this.proxy.On(SignalRApiConstants.TurnOffScreensIdentification, async () =>
            {
                await WallsSignalRInteractionManager.TurnOffScreenIdentificationAsync();
            });

            this.proxy.On<string>(SignalRApiConstants.RestartWithAdminRights, async (userId) =>
            {
                await WallsSignalRInteractionManager.RestartDesktopClientWithAdminRightsAsync(userId);
            });

            this.proxy.On<string>(SignalRApiConstants.CheckIfClientIsRunningAsAdmin, async (userId) =>
            {
                await WallsSignalRInteractionManager.CheckIfClientIsRunningAsAdminAsync(userId);
            });

            this.proxy.On<string>(SignalRApiConstants.CheckIfClientIsAbleForUsage, async (userId) =>
            {
                await WallsSignalRInteractionManager.CheckIfClientIsAbleForUsageAsync(userId);
            });

            this.proxy.On(SignalRApiConstants.StopAllContent, async () =>
            {
                await WallsSignalRInteractionManager.StopAllContentAsync();
            });

            this.proxy.On<string>(SignalRApiConstants.Reset, async (userId) =>
            {
                await WallsSignalRInteractionManager.ResetAsync(userId);
            });
            this.proxy.On<string, string>(SignalRApiConstants.GenerateOSBaseLicenseFile, WallsSignalRInteractionManager.GenerateOSBaseLicenseValues);
            this.proxy.On<string, string>(SignalRApiConstants.ActivateLicenseFile, WallsSignalRInteractionManager.ActivateOSBaseLicense);
        }

        private bool StartCommand(ICommandPackage cmd)
        {
            //commands used to indetify duplicated device screens
            if (!this.CheckIfCommandShouldBeExecutedOnCurrentClient(cmd))
            {
                return false;
            }

            this.OnCommandStarted.Invoke(new SignalRCommandEventArgs
            {
                Title = cmd.NotifyIconTitle,
                Message = cmd.NotifyIconText,
                Delay = 5
            });

            bool success = cmd.Action();
            if (!success)
            {
                this.OnCommandStarted.Invoke(new SignalRCommandEventArgs
                {
                    Title = cmd.NotifyIconTitle,
                    Message = DesktopConstants.OperationFailed,
                    Delay = 3,
                    ToolTipIcon = ToolTipIcon.Error
                });
                _logger.Error("Error starting command package");
            }
            
            SynchService.SynchWithServer();

            return success;            
        }

        private bool CheckIfCommandShouldBeExecutedOnCurrentClient(ICommandPackage command)
        {
            bool execute = true;

            //always should be executed
            if (command is UpdatePlaylistCommandPackage)
            {
                return true;
            }

            //commands are used to indetify duplicated device screens
            if (command is AbstractCommandPackage abstractCommand)
            {
                bool isCurrentMonitor = ScreenManager.ScreenInfoList.Exists(screen => screen.ScreenID == abstractCommand.ScreenId);

                if (!isCurrentMonitor)
                {
                    execute = false;
                }
            }

            return execute;
        }

        private async void SendLocalDataAsync(string ctxId)
        {
            var launchers = LocalDataFetcher.FindLaunchers().OrderBy(x => x.LauncherTitle).ToList();
            var downloadsPath = KnownFolders.GetPath(KnownFolder.Downloads);
            var files = new List<LocalFileItem>();

            var localDataInstance = new LocalData
            {
                PhysicalAddress = PhysicalAddressHelper.GetLocalPhysicalAddress(),
                LastUpdated = DateTime.Now,
                LocalLaunchers = launchers
            };

            await ServerInteractionProvider.SendLocalDataAsync(localDataInstance, ctxId);
        }

        public void Disconnect()
        {
            //turn off the event, because the disconnect is managed, not handled.
            isDisconnect = true;
            try
            {
                this.hubConnection.Stop();
                this.hubConnection.Dispose();
                this.hubConnection = null;
            }
            catch (Exception e)
            {
                _logger.Error("Error while disconnectiong with SignalR hub:" + e);
            }
        }

        private void OnClose()
        {
            if (isDisconnect)
            {
                return;
            }

            this.OnConnectionFalls?.Invoke(false, isDisconnect);
        }

        private static List<string> NetworkComputers()
        {
            var query = from Computers in new DirectoryEntry(DesktopConstants.NetworkComputerPath).Children.Cast<DirectoryEntry>()
                        from Computer in Computers.Children.Cast<DirectoryEntry>()
                        where Computer.SchemaClassName == DesktopConstants.SchemaClassName
                        orderby Computer.Name
                        select Computer.Name;
            return query.ToList();
        }

        private string GetIpAddress()
        {
            string strIpAddress;
            using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, 0))
            {
                try
                {
                    socket.Connect(DesktopConstants.DefaultSocketHost, DesktopConstants.DefaultSocketPort);
                    var endPoint = socket.LocalEndPoint as System.Net.IPEndPoint;
                    strIpAddress = endPoint.Address.ToString();
                }
                catch (Exception ex)
                {
                    _logger.Error($"GetIpAddress - {ex}");
                    return DesktopConstants.DefaultIpAddress;
                }
                
            }

            return strIpAddress;
        }

        #endregion

        public class SignalRCommandEventArgs
        {
            public string Title { get; set; }
            public string Message { get; set; }
            public int Delay { get; set; } = 1;
            public ToolTipIcon ToolTipIcon { get; set; } = ToolTipIcon.Info;
        }

        public delegate void SignalRCommandEventHandler(SignalRCommandEventArgs arg);
        
        public delegate void SignalRConnectionFalls(bool isForceRestart = false, bool reLogin = false);
    }
}
