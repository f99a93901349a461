/*
 * Controls Android devices over ADB in two ways: most commands go through a SignalR hub to the
 * group named by a machine's physical address, carrying the current user's id, while the ByServer
 * methods first pass a link-feature check and then run ADB on this server through AdbHelper. A
 * process-wide list, AdbDevices.Devices, holds each device's address, location, status and key.
 * InitializeAdbDevices creates it, NotifyUser refreshes it from connected-device reports, and
 * RemoveDeviceFromList and RegisterDeviceKey look devices up in it, with changes mostly made under
 * a static lock. Files in the site's Content folder back the rest: construction downloads the
 * Spacedesk configuration and latest APK when they are missing, the configuration text travels
 * with configuration commands, and uploads are kept inside that folder. After server-side connects
 * and disconnects, the connected-device list is pushed to administrators and to the users returned
 * by the current user's machine-assignment query.
 */
using Zenlelin.Domain.Core;
using Zenlelin.Domain.Core.Constants.Web;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.Enumerations;
using Zenlelin.Domain.Core.RealtimeInteraction.Notifications;
using Zenlelin.Domain.Core.ViewModels.AdbViewModels;
using Zenlelin.Domain.Core.ViewModels.MachineViewModels;
using Zenlelin.Infrastructure.Interfaces;
using Zenlelin.Services.Constants;
using Zenlelin.Services.Helpers;
using Zenlelin.Services.Interfaces;
using log4net;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.SignalR;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using File = System.IO.File;

namespace Zenlelin.Services.Business
{
    public class AdbService : IAdbService
    {
        #region Private

        #region Fields

        /// <summary>
        /// Static, so posted-file saves are serialized across every instance of the service, not
        /// just this one.
        /// </summary>
        private static readonly object _writeLocker = new object();
        /// <summary>
        /// Static guard for the shared static AdbDevices.Devices list, which every instance and
        /// request reads and changes.
        /// </summary>
        private static readonly object _devicesLocker = new object();
        private readonly IHubContext _gatewayHubContext;
        private readonly ICurrentUserDataService _currentUserDataService;
        private readonly IMachineService _machineService;
        private readonly ILog _log;
        private readonly IUnitOfWork _unitOfWork;
        private readonly IValidationService _validationService;
        private readonly UserManager<ApplicationUser> _userManager;
        /// <summary>
        /// Resolved when the instance is built, so the service must be constructed while
        /// HttpContext.Current is set, that is, inside a request. Other paths are built by
        /// appending a file name, so the value is expected to end in a separator.
        /// </summary>
        private string contentFilePath = HttpContext.Current.Server.MapPath("~/Content/");

        #endregion Fields

        #region Methods

        /// <summary>
        /// Runs from the constructor, so each new instance checks that the Spacedesk configuration
        /// and latest APK exist in Content and downloads whichever is missing; once both files
        /// exist, this only costs two existence checks.
        /// </summary>
        private void Init()
        {
            UploadSpacedeskConfigurationFile();
            UploadLatestSpacedeskFile();
        }

        /// <summary>
        /// Marks as offline each device at the notification's location whose address contains none
        /// of the reported names. For example, if two devices are stored for a location and the
        /// report lists only the first, the second becomes "offline". Devices at other locations
        /// are left alone. The caller holds _devicesLocker.
        /// </summary>
        private void UpdateAllDevicesStatus(AdbNotification notification)
        {
            foreach (var device in AdbDevices.Devices.Where(d => d.Location == notification.PhysicalAddress))
            {
                var isMatch = false;
                foreach (var item in notification.Message)
                {
                    // The match is a substring test on the stored address, not an equality test,
                    // so a reported name matches any stored address that contains it.
                    if (device.IpAddress.Contains(item.Name))
                    {
                        isMatch = true;
                        break;
                    }
                }

                if (!isMatch)
                {
                    device.Status = "offline";
                }
            }
        }

        /// <summary>
        /// Merges one connected-devices report into the shared list. Stale entries are marked
        /// offline first, then each reported entry either updates the first stored device whose
        /// address contains its name or is appended as a new device. Each entry's name is the
        /// device address and its first value is the status.
        /// </summary>
        private void UpdateAllDevicesList(AdbNotification notification)
        {
            // A report with no message leaves the list untouched and is forwarded as it arrived.
            if (notification.Message == null)
            {
                return;
            }

            // Must run before the merge loop. Otherwise devices that are merged or added from this
            // same report would be compared again, and a device that has just moved to this
            // location could be marked offline.
            UpdateAllDevicesStatus(notification);

            foreach (var item in notification.Message)
            {
                var matchedDevice = AdbDevices.Devices.FirstOrDefault(t => t.IpAddress.Contains(item.Name));

                if (matchedDevice != null)
                {
                    // A device reported by a different physical address moves to that location, so
                    // the list keeps only the last location that reported it.
                    matchedDevice.Location = notification.PhysicalAddress;
                    matchedDevice.Status = item.First.Value;
                }
                else
                {
                    AdbDevices.Devices.Add(
                        new AdbDevices.Device
                        {
                            IpAddress = item.Name,
                            Location = notification.PhysicalAddress,
                            Status = item.First.Value
                        });
                }
            }

            // A copy of the shared list is sent, so a change made later cannot disturb its
            // serialization.
            notification.Message = AdbDevices.Devices.ToList();
        }

        /// <summary>
        /// Performs save related to update related file.
        /// </summary>
        /// <param name="postedFile">Posted Uploaded file</param>
        /// <param name="filePath">Path of the content directory</param>
        /// <returns>True if file is saved else false.</returns>
        private bool IsInsideContentFolder(string filePath)
        {
            // Any failure while resolving the paths, such as an invalid path, counts as outside
            // the folder, so the upload is refused.
            try
            {
                string basePath = Path.GetFullPath(contentFilePath);
                // The trailing separator stops a sibling folder from passing the prefix test.
                // Without it, a base of "...\Content" would also accept "...\Content2\file".
                if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    basePath += Path.DirectorySeparatorChar;
                }

                // GetFullPath resolves ".." segments first, so "Content\..\web.config" becomes a
                // path beside Content, fails the prefix test, and returns false. The comparison
                // ignores case.
                return Path.GetFullPath(filePath).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns false instead of throwing when the save fails, so UploadFile can simply report
        /// false to its caller.
        /// </summary>
        private bool IsSaved(HttpPostedFile postedFile, string filePath)
        {
            try
            {
                // Only the disk write is inside the lock, so concurrent uploads wait for one
                // another only while they save.
                lock (_writeLocker)
                {
                    postedFile.SaveAs(filePath);
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Connects to ADB device.
        /// </summary>
        /// <param name="ipAddress">IP Address of ADB device</param>
        private async Task ConnectAdbDeviceIfNotConnectedAsync(string ipAddress)
        {
            // Does nothing when the address is already in the server's ADB device list. Only a
            // newly made connection triggers the notification below.
            if (!AdbHelper.GetConnectedDevices(true).Contains(ipAddress))
            {
                AdbHelper.ConnectDevice(ipAddress);

                int attemptsToStartOfflineDevice = 0;
                // One direct attempt is made first. TCP mode is enabled once only when that
                // attempt fails, and the retries below come after it.
                if (!AdbHelper.IsDeviceConnected(ipAddress))
                {
                    AdbHelper.EnableTcp();
                }

                // Retries once per second up to AdbConstants.MaxAttemptsToStartOfflineDevice
                // times, so N attempts add about N seconds. The loop ends on success or when the
                // attempts run out, and the log and notification below follow in either case.
                while (attemptsToStartOfflineDevice < AdbConstants.MaxAttemptsToStartOfflineDevice &&
                       !AdbHelper.IsDeviceConnected(ipAddress))
                {
                    attemptsToStartOfflineDevice++;
                    await Task.Delay(1000);
                    AdbHelper.ConnectDevice(ipAddress);
                }

                _log.Info($"ConnectAdbDeviceIfNotConnected - connected ABD device {ipAddress}");
                await NotifyUsersAboutConnectedAdbDevices();
            }
        }

        #endregion Methods

        #endregion Private

        #region Constructor

        /// <summary>
        /// Inizializes new instance of AdbService class.
        /// </summary>
        /// <param name="gatewayHubContext">SignalR hub instance</param>
        /// <param name="currentUserDataService">Current user data service instance</param>
        /// <param name="machineService">Machine service instance</param>
        /// <param name="log">Logging instance</param>
        /// <param name="unitOfWork">Unit of work service instance</param>
        /// <param name="validationService">Validation service instance</param>
        /// <param name="userManager">User manager service instance</param>
        public AdbService(IHubContext gatewayHubContext, ICurrentUserDataService currentUserDataService,
            IMachineService machineService, ILog log, IUnitOfWork unitOfWork, IValidationService validationService,
            UserManager<ApplicationUser> userManager)
        {
            // Dependencies are stored before Init runs, because Init's download methods log
            // through _log.
            _gatewayHubContext = gatewayHubContext;
            _currentUserDataService = currentUserDataService;
            _machineService = machineService;
            _log = log;
            _unitOfWork = unitOfWork;
            _userManager = userManager;
            _validationService = validationService;
            Init();
        }

        #endregion Constructor

        /// <summary>
        /// Sends the command to the agent group named by the physical address and passes the
        /// caller's user id along. The same pattern is used by the other methods that take a
        /// physical address and return void.
        /// </summary>
        public void ConnectDevice(string physicalAddress, string ipadress)
        {
            _log.Info($"ConnectDevice - connecting ABD device {physicalAddress} {ipadress} by user {_currentUserDataService.UserName.Value}");
            string userId = _currentUserDataService.UserId.Value;

            _gatewayHubContext.Clients.Group(physicalAddress).AdbConnectDevice(userId, ipadress);
        }

        /// <summary>
        /// Does the connect here on the server rather than through an agent. It throws from the
        /// validation call before any ADB command runs if the link feature is not allowed.
        /// </summary>
        public async Task ConnectDeviceByServerAsync(string ipadress)
        {
            _log.Info($"ConnectDeviceByServer - connecting ABD device {ipadress} by user {_currentUserDataService.UserName.Value}");
            await _validationService.ValidateIsLinkFeatureAllowed();

            AdbHelper.ConnectDevice(ipadress);

            // A single fallback: TCP is enabled and the connect is tried once more. The result is
            // not checked again, so the log and notification below follow either way.
            if (!AdbHelper.IsDeviceConnected(ipadress))
            {
                AdbHelper.EnableTcp();
                AdbHelper.ConnectDevice(ipadress);
            }

            _log.Info($"ConnectDeviceByServer - connected ABD device {ipadress} by user {_currentUserDataService.UserName.Value}");
            await NotifyUsersAboutConnectedAdbDevices();
        }

        public void DisconnectDevice(string physicalAddress, string ipadress)
        {
            _log.Info($"DisconnectDevice - disconnecting ABD device {physicalAddress} {ipadress} by user {_currentUserDataService.UserName.Value}");
            string userId = _currentUserDataService.UserId.Value;

            _gatewayHubContext.Clients.Group(physicalAddress).AdbDisconnectDevice(userId, ipadress);
        }

        /// <summary>
        /// Runs the disconnect on the server and then pushes the updated connected-device list to
        /// the same users as a server-side connect.
        /// </summary>
        public async Task DisconnectDeviceByServerAsync(string ipadress)
        {
            _log.Info($"DisconnectDeviceByServer - disconnecting ABD device {ipadress} by user {_currentUserDataService.UserName.Value}");
            await _validationService.ValidateIsLinkFeatureAllowed();

            AdbHelper.DisconnectDevice(ipadress);

            _log.Info($"DisconnectDeviceByServer - connected ABD device {ipadress} by user {_currentUserDataService.UserName.Value}");
            await NotifyUsersAboutConnectedAdbDevices();
        }

        /// <summary>
        /// The device argument is sent as it is, and unlike most commands here, the log line has no
        /// user name.
        /// </summary>
        public void EnableWirelessAccess(string physicalAddress, string device)
        {
            _log.Info($"EnableWirelessAccess - enabling wireless access for ABD device {physicalAddress} {device}");
            string userId = _currentUserDataService.UserId.Value;

            _gatewayHubContext.Clients.Group(physicalAddress).AdbEnableWirelessAccess(userId, device);
        }

        /// <summary>
        /// Makes sure the shared list exists before asking the agent for its devices, because the
        /// reply handled in NotifyUser merges into that list.
        /// </summary>
        public void GetConnectedDevices(string physicalAddress)
        {
            InitializeAdbDevices();

            string userId = _currentUserDataService.UserId.Value;

            _gatewayHubContext.Clients.Group(physicalAddress).AdbGetConnectedDevices(userId, physicalAddress);
        }

        /// <summary>
        /// The device list is sent only to the current user's group. Errors from the server's ADB
        /// query are logged and not rethrown, so the caller gets no reply on failure.
        /// </summary>
        public void GetConnectedDevicesToServer()
        {
            InitializeAdbDevices();

            try
            {
                List<string> devices = AdbHelper.GetConnectedDevices(true);
                _gatewayHubContext.Clients.Group(_currentUserDataService.UserId.Value).AdbConnectedDevices(devices);
            }
            catch (Exception exception)
            {
                _log.Info($"GetConnectedDevicesToServer - Exception at getting connected devices. Message: {exception}");
            }
        }

        /// <summary>
        /// Sends the request only. Whatever the agent returns is not handled by this method.
        /// </summary>
        public void GetSpacedeskConfiguration(string physicalAddress, string ipadress)
        {
            string userId = _currentUserDataService.UserId.Value;

            _gatewayHubContext.Clients.Group(physicalAddress).AdbGetSpacedeskConfiguration(userId, ipadress);
        }

        public void GetSpacedeskStatus(string physicalAddress, string ipadress)
        {
            string userId = _currentUserDataService.UserId.Value;

            _gatewayHubContext.Clients.Group(physicalAddress).AdbGetSpacedeskStatus(userId, ipadress);
        }

        public void RebootDevice(string physicalAddress, string ipadress)
        {
            _log.Info($"RebootDevice - rebooting ABD device {physicalAddress} {ipadress} by user {_currentUserDataService.UserName.Value}");
            string userId = _currentUserDataService.UserId.Value;

            _gatewayHubContext.Clients.Group(physicalAddress).AdbRebootDevice(userId, ipadress);
        }

        /// <summary>
        /// The validation call sits outside the try, so its exception reaches the caller unchanged.
        /// Every failure inside the try, including a failed connect, reaches the caller as the
        /// generic invalid-command exception.
        /// </summary>
        public async Task RebootDeviceByServerAsync(string ipAddress)
        {
            _log.Info($"RebootDeviceByServer - rebooting ABD device {ipAddress} by server by user {_currentUserDataService.UserName.Value}");
            await _validationService.ValidateIsLinkFeatureAllowed();

            try
            {
                await ConnectAdbDeviceIfNotConnectedAsync(ipAddress);

                // Any result other than 0 is treated as failure. The throw is caught just below,
                // logged, and thrown again with the generic message.
                if (AdbHelper.RebootDevice(ipAddress) != 0)
                {
                    throw new Exception(ExceptionMessagesWebConstants.InvalidCommand);
                }
            }
            catch (Exception exception)
            {
                _log.Info($"RebootDeviceByServer - Exception at rebooting ABD device {ipAddress} by server. Message: {exception}");

                throw new Exception(ExceptionMessagesWebConstants.InvalidCommand);
            }
        }

        /// <summary>
        /// Follows the same flow as RebootDeviceByServerAsync: validate, make sure the device is
        /// connected, run the command, and turn any failure into the generic invalid-command
        /// exception.
        /// </summary>
        public async Task ShutDownDeviceByServerAsync(string ipAddress)
        {
            _log.Info($"ShutDownDeviceByServerAsync - shutting down ABD device {ipAddress} by server by user {_currentUserDataService.UserName.Value}");
            await _validationService.ValidateIsLinkFeatureAllowed();

            try
            {
                await ConnectAdbDeviceIfNotConnectedAsync(ipAddress);

                // Same result rule as rebooting: only 0 counts as success.
                if (AdbHelper.ShutDownDevice(ipAddress) != 0)
                {
                    throw new Exception(ExceptionMessagesWebConstants.InvalidCommand);
                }
            }
            catch (Exception exception)
            {
                _log.Info($"ShutDownDeviceByServerAsync - Exception at shutting down ABD device {ipAddress} by server. Message: {exception}");

                throw new Exception(ExceptionMessagesWebConstants.InvalidCommand);
            }
        }

        /// <summary>
        /// The device key parameter is accepted but is not forwarded with the reconnect command.
        /// </summary>
        public void ReconnectDevice(string physicalAddress, string ipadress, string deviceKey)
        {
            _log.Info($"ReconnectDevice - reconnecting ABD device {physicalAddress} {ipadress} by user {_currentUserDataService.UserName.Value}");
            string userId = _currentUserDataService.UserId.Value;

            _gatewayHubContext.Clients.Group(physicalAddress).AdbReconnectDevice(userId, ipadress);
        }

        public void RestartSpacedesk(string physicalAddress, string ipadress)
        {
            _log.Info($"RestartSpacedesk - restarting ABD device {physicalAddress} {ipadress} by user {_currentUserDataService.UserName.Value}");
            string userId = _currentUserDataService.UserId.Value;

            _gatewayHubContext.Clients.Group(physicalAddress).AdbRestartSpacedesk(userId, ipadress);
        }

        /// <summary>
        /// Unlike the other agent commands, this one passes the link-feature check first and sends
        /// no user id, so every client in the physical address group receives the restart.
        /// </summary>
        public async Task RestartAgentApplicationAsync(string physicalAddress)
        {
            _log.Info($"RestartAgentApplication - restarting ABD device {physicalAddress}by user {_currentUserDataService.UserName.Value}");
            await _validationService.ValidateIsLinkFeatureAllowed();

            _gatewayHubContext.Clients.Group(physicalAddress).RestartApplication();
        }

        public void StartSpacedesk(string physicalAddress, string ipadress)
        {
            _log.Info($"StartSpacedesk - srarting ABD device {physicalAddress} {ipadress} by user {_currentUserDataService.UserName.Value}");
            string userId = _currentUserDataService.UserId.Value;

            _gatewayHubContext.Clients.Group(physicalAddress).AdbStartSpacedesk(userId, ipadress);
        }

        public void StopSpacedesk(string physicalAddress, string ipadress)
        {
            _log.Info($"StopSpacedesk - stopping ABD device {physicalAddress} {ipadress} by user {_currentUserDataService.UserName.Value}");
            string userId = _currentUserDataService.UserId.Value;

            _gatewayHubContext.Clients.Group(physicalAddress).AdbStopSpacedesk(userId, ipadress);
        }

        /// <summary>
        /// The configuration file is read from disk on every call, so a missing file in Content
        /// throws here before anything is sent.
        /// </summary>
        public void UpdateDefaultSpacedeskConfiguration(string physicalAddress, string ipadress, string serverIp,
            Guid deviceKey, string encodingType)
        {
            _log.Info($"UpdateDefaultSpacedeskConfiguration - ABD device {physicalAddress} {ipadress}");
            string userId = _currentUserDataService.UserId.Value;
            string configFile = File.ReadAllText(contentFilePath + StringConstants.AdbConfigFileName);

            _gatewayHubContext.Clients.Group(physicalAddress).AdbUpdateDefaultSpacedeskConfiguration(userId,
                ipadress, serverIp, configFile, deviceKey, encodingType);
        }

        /// <summary>
        /// Sends a single command for all listed devices. Device addresses and keys travel as two
        /// separate lists, so the agent must pair them by position.
        /// </summary>
        public void UpdateMultipleSpacedeskConfiguration(string physicalAddress, List<string> devicesIp, string serverIp,
            List<Guid> deviceKeys, string encodingType)
        {
            _log.Info($"UpdateMultipleSpacedeskConfiguration - ABD devices {physicalAddress} {string.Join(", ", devicesIp)}");
            string userId = _currentUserDataService.UserId.Value;
            string configFile = File.ReadAllText(contentFilePath + StringConstants.AdbConfigFileName);

            _gatewayHubContext.Clients.Group(physicalAddress).AdbUpdateMultipleSpacedeskConfiguration(userId,
                devicesIp, serverIp, configFile, deviceKeys, encodingType);
        }

        /// <summary>
        /// The flag and address list are forwarded unchanged. For the separate latest and standard
        /// APK files, see DownloadSpacedeskFile.
        /// </summary>
        public void UpdateSpacedesk(string physicalAddress, List<string> ipadresses, bool isDefault)
        {
            _log.Info($"UpdateSpacedesk - ABD devices {physicalAddress} {string.Join(", ", ipadresses)} by user {_currentUserDataService.UserName.Value}");
            string userId = _currentUserDataService.UserId.Value;

            _gatewayHubContext.Clients.Group(physicalAddress).AdbUpdateSpacedesk(userId, ipadresses, isDefault);
        }

        /// <summary>
        /// Installs the APK named by the server settings on every listed device from this server.
        /// Any failure, including a missing file, is only logged and never rethrown, so the caller
        /// cannot tell success from failure.
        /// </summary>
        public async Task UpdateAndroidAgentAsync(IEnumerable<PhysicalAddressIpAddressViewModel> model)
        {
            _log.Info($"UpdateAndroidAgent - updating ABD devices by user {_currentUserDataService.UserName.Value}");
            await _validationService.ValidateIsLinkFeatureAllowed();

            try
            {
                string apkFileName = new ServerSettings().UpdateApkFileName;
                string apksDirectoryPath = contentFilePath + "Installers/";
                string apkFilePath = apksDirectoryPath + apkFileName;

                // Checked once before any device is touched, so a missing file stops the whole
                // batch before any progress is sent.
                if (!File.Exists(apkFilePath))
                {
                    throw new Exception("File was not downloaded");
                }

                string userId = _currentUserDataService.UserId.Value;

                // Parallel.ForEach blocks until every device has finished. An exception in one
                // device is gathered into an AggregateException that reaches the catch below,
                // while devices already running may still complete.
                Parallel.ForEach(model, device =>
                {
                    _log.Info($"UpdateAndroidAgent - updating ABD device {device.PhysicalAddress}");
                    var updateClientPercentageViewModel = new UpdateClientPercentageViewModel
                    {
                        MacAddress = device.PhysicalAddress,
                        Percentage = 0
                    };

                    // Each device reports only two progress points: 0 before the install starts
                    // and 100 after it returns, along with an ApkUpdated message for that physical
                    // address.
                    _gatewayHubContext.Clients.Group(userId).NotifyWebClientWithUpdatePercentage(updateClientPercentageViewModel);
                    AdbHelper.UpdateApplication(device.IpAddress, apkFilePath);

                    updateClientPercentageViewModel.Percentage = 100;

                    _gatewayHubContext.Clients.Group(userId).NotifyWebClientWithUpdatePercentage(updateClientPercentageViewModel);
                    _gatewayHubContext.Clients.Group(userId).ApkUpdated(device.PhysicalAddress);

                    _log.Info($"UpdateAndroidAgent - updated ABD device {device.PhysicalAddress}");
                });

                _log.Info($"UpdateAndroidAgent - updated ABD devices");
            }
            catch (Exception exception)
            {
                _log.Info($"UpdateAndroidAgent - Exception: {exception}");
            }
        }

        public void UpdateSpacedeskConfiguration(string physicalAddress, string ipadress, string configFile)
        {
            // string.Join with a single string argument treats it as one value, so the log shows
            // the address as it is.
            _log.Info($"UpdateSpacedeskConfiguration - ABD devices {physicalAddress} {string.Join(", ", ipadress)}");
            string userId = _currentUserDataService.UserId.Value;

            _gatewayHubContext.Clients.Group(physicalAddress).AdbUpdateSpacedeskConfiguration(userId, ipadress,
                configFile);
        }

        public void GetLocalIpAddress(string physicalAddress)
        {
            _log.Info($"GetLocalIpAddress - ABD device {physicalAddress}");
            string userId = _currentUserDataService.UserId.Value;

            _gatewayHubContext.Clients.Group(physicalAddress).AdbGetLocalIpAddress(userId, physicalAddress);
        }

        /// <summary>
        /// Only forwards the availability check. The answer is not awaited here.
        /// </summary>
        public void CheckDeviceAvailable(string physicalAddress, string ipadress)
        {
            string userId = _currentUserDataService.UserId.Value;

            _gatewayHubContext.Clients.Group(physicalAddress).AdbCheckDeviceAvailable(userId, ipadress);
        }

        public void RemoveDeviceKeysDuplicates(string physicalAddress, List<string> deviceKeys)
        {
            string userId = _currentUserDataService.UserId.Value;

            _gatewayHubContext.Clients.Group(physicalAddress).AdbRemoveDeviceKeysDuplicates(userId, deviceKeys);
        }

        /// <summary>
        /// Removes the first stored device whose address contains the given text, then sends a
        /// disconnect command to each listed physical address. When no device matches, nothing is
        /// removed and no disconnect is sent.
        /// </summary>
        public void RemoveDeviceFromList(string ipadress, List<string> physicalAddresses)
        {
            AdbDevices.Device currentDevice;
            lock (_devicesLocker)
            {
                // The lookup and the removal are each made under the shared lock, so they do not
                // overlap with a report being merged into the list.
                currentDevice = AdbDevices.Devices.FirstOrDefault(d => d.IpAddress.Contains(ipadress));
            }
            if (currentDevice == null)
            {
                return;
            }

            lock (_devicesLocker)
            {
                AdbDevices.Devices.Remove(currentDevice);
            }

            foreach (string physicalAddress in physicalAddresses)
            {
                DisconnectDevice(physicalAddress, ipadress);
            }
        }

        /// <summary>
        /// Assigns a key only once per device. It returns false when no stored address contains the
        /// given address, when the device already has a key, or when the new key is null or empty.
        /// It returns true only when the key is stored.
        /// </summary>
        public bool RegisterDeviceKey(string deviceKey, string ipadress)
        {
            AdbDevices.Device match;
            lock (_devicesLocker)
            {
                match = AdbDevices.Devices.FirstOrDefault(d => d.IpAddress.Contains(ipadress));
            }
            if (match == null)
            {
                return false;
            }

            // A device that already has a key keeps it, so a second registration cannot replace
            // the first.
            if (!string.IsNullOrEmpty(match.DeviceKey) || string.IsNullOrEmpty(deviceKey))
            {
                return false;
            }

            match.DeviceKey = deviceKey;
            return true;
        }

        /// <summary>
        /// Forwards every notification to the group named by its UserId. Only connected-device
        /// reports change the shared list first.
        /// </summary>
        public void NotifyUser(AdbNotification notification)
        {
            // The sender string selects the handling. Other senders, such as "AdbServiceLoad" from
            // InitializeAdbDevices, skip the merge, which matters because the list may still be
            // null at that point.
            if (notification.Sender == "AdbGetConnectedDevices")
            {
                lock (_devicesLocker)
                {
                    UpdateAllDevicesList(notification);
                }
            }

            _gatewayHubContext.Clients.Group(notification.UserId).NotifyUserAdb(notification);
        }

        /// <summary>
        /// Picks the latest or the standard APK from Content and opens it read-only. The caller
        /// owns the returned stream and must dispose it.
        /// </summary>
        public FileStream DownloadSpacedeskFile(bool isLatestVersion = false)
        {
            _log.Info($"DownloadSpacedeskFile - downloading Spacedesk file");
            string spacedeskApkFilePath = isLatestVersion ?
                contentFilePath + StringConstants.LatestSpacedeskApkFileName : contentFilePath + StringConstants.SpacedeskApkFileName;

            if (!File.Exists(spacedeskApkFilePath))
            {
                throw new FileNotFoundException(ExceptionMessagesWebConstants.ClientInstallationNotFound);
            }

            return new FileStream(spacedeskApkFilePath, FileMode.Open, FileAccess.Read);
        }

        /// <summary>
        /// Same contract as DownloadSpacedeskFile for the agent APK: it throws
        /// FileNotFoundException when the file is missing, and otherwise returns an open read-only
        /// stream that the caller must dispose.
        /// </summary>
        public FileStream DownloadAndroidAgentFile()
        {
            _log.Info($"DownloadAndroidAgentFile - downloading Agent file");
            string apkFilePath = contentFilePath + StringConstants.AgentApkFileName;

            if (!File.Exists(apkFilePath))
            {
                throw new FileNotFoundException(ExceptionMessagesWebConstants.ApkInstallationNotFound);
            }

            return new FileStream(apkFilePath, FileMode.Open, FileAccess.Read);
        }

        /// <summary>
        /// Saves only the first file of the current request into Content under the given name. It
        /// returns false when there is no file, when the name would resolve outside Content, or
        /// when the save fails.
        /// </summary>
        public bool UploadFile(string apkFileName)
        {
            _log.Info($"UploadFile - uploading Spacedesk file");
            HttpRequest request = HttpContext.Current.Request;

            if (request.Files.Count > 0)
            {
                HttpPostedFile uploaded = request.Files.Get(0);
                string filePath = contentFilePath + apkFileName;

                // The path check runs first, and the && short-circuits, so a rejected name is
                // never written to disk.
                if (IsInsideContentFolder(filePath) && IsSaved(uploaded, filePath))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Downloads the configuration from StringConstants.AdbConfigFileUrl into Content. It
        /// returns false when the file already exists or when the download or write fails, and true
        /// only after writing it.
        /// </summary>
        public bool UploadSpacedeskConfigurationFile()
        {
            _log.Info($"UploadSpacedeskConfigurationFile - uploading Spacedesk configuration file");
            string configFilePath = contentFilePath + StringConstants.AdbConfigFileName;
            // An existing file is never replaced, so a configuration already in place, or changed
            // locally, survives later calls, including the one from Init.
            if (File.Exists(configFilePath))
            {
                return false;
            }

            try
            {
                string content;
                using (var client = new System.Net.WebClient())
                {
                    content = client.DownloadString(StringConstants.AdbConfigFileUrl);
                }

                // Written only after the whole download has succeeded, so a failed download leaves
                // no partial file.
                File.WriteAllText(configFilePath, content);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Like the configuration download, it returns false when the file already exists or the
        /// download fails. Here, however, DownloadFile writes straight to the target path.
        /// </summary>
        public bool UploadLatestSpacedeskFile()
        {
            _log.Info($"UploadLatestSpacedeskFile - uploading latest Spacedesk file");
            if (File.Exists(contentFilePath + StringConstants.LatestSpacedeskApkFileName))
            {
                return false;
            }

            using (var client = new System.Net.WebClient())
            {
                try
                {
                    client.DownloadFile(StringConstants.LatestSpacedeskApkUrl, contentFilePath + StringConstants.LatestSpacedeskApkFileName);
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Creates the shared device list once per process, with the first caller's user receiving
        /// an "AdbServiceLoad" notification. Later calls return at the first check.
        /// </summary>
        public void InitializeAdbDevices()
        {
            // A quick check without the lock. The lock below repeats the test, so two callers
            // racing past this point still create only one list.
            if (AdbDevices.Devices != null)
            {
                return;
            }

            #region Get connected devices

            string userId = _currentUserDataService.UserId.Value;

            // Sent before the list exists, so NotifyUser must not merge for this sender, which its
            // sender test guarantees.
            NotifyUser(new AdbNotification
            {
                UserId = userId,
                Sender = "AdbServiceLoad",
                Message = true
            });

            lock (_devicesLocker)
            {
                if (AdbDevices.Devices == null)
                {
                    AdbDevices.Devices = new List<AdbDevices.Device>();
                }
            }

            #endregion Get connected devices
        }

        /// <summary>
        /// Sends one configuration command that covers every device view model, together with the
        /// configuration text read from Content on each call.
        /// </summary>
        public void UpdateSpacedeskConfigurationForAllDevices(string physicalAddress, string serverIp,
            List<UpdateConfigurationDeviceViewModel> devices)
        {
            _log.Info($"UpdateSpacedeskConfigurationForAllDevices - ABD devices {physicalAddress} {serverIp}");
            string userId = _currentUserDataService.UserId.Value;
            string configFile = File.ReadAllText(contentFilePath + StringConstants.AdbConfigFileName);

            _gatewayHubContext.Clients.Group(physicalAddress).AdbUpdateSpacedeskConfigurationForAllDevices(userId,
                serverIp, configFile, devices);
        }

        /// <summary>
        /// Sends a separate connected-devices request to each physical address group, all tagged
        /// with the same user id. An empty list sends nothing.
        /// </summary>
        public void GetAllConnectedDevices(List<string> physicalAddresses)
        {
            string userId = _currentUserDataService.UserId.Value;

            foreach (string physicalAddress in physicalAddresses)
            {
                _gatewayHubContext.Clients.Group(physicalAddress).AdbGetConnectedDevices(userId, physicalAddress);
            }
        }

        /// <summary>
        /// Wakes or sleeps a device from the server. Any other DeviceState value only connects and
        /// logs. Unlike reboot and shutdown, failures after validation are logged and not rethrown.
        /// </summary>
        public async Task SwitchDeviceStateByServerAsync(string ipAddress, DeviceState deviceState)
        {
            _log.Info($"SwitchDeviceState - switching devices to {deviceState} state");
            await _validationService.ValidateIsLinkFeatureAllowed();

            try
            {
                await ConnectAdbDeviceIfNotConnectedAsync(ipAddress);

                _log.Info($"SwitchDeviceState - switching {ipAddress} to {deviceState} state");

                if (deviceState == DeviceState.TurnOn)
                {
                    AdbHelper.SetWakeUpState(ipAddress);
                }
                else if (deviceState == DeviceState.TurnOff)
                {
                    AdbHelper.SetSleepState(ipAddress);
                }

                _log.Info($"SwitchDeviceState - switched {ipAddress} to {deviceState} state");
            }
            catch (Exception exception)
            {
                _log.Info($"SwitchDeviceState - Exception: {exception}");
            }
        }

        /// <summary>
        /// Builds the recipient list from every Administrator plus the user ids returned for the
        /// current user's machine assignments. Each id names a hub group, and the server's current
        /// ADB device list is sent to all of those groups.
        /// </summary>
        private async Task NotifyUsersAboutConnectedAdbDevices()
        {
            IEnumerable<UserMachineRelation> users = await _unitOfWork.MachinesRepository
                .SelectUsersMachineAssignmentsByUserAsync(_currentUserDataService.UserId.Value);

            var administratorUsers = new List<ApplicationUser>();
            // Loads every user and queries roles one user at a time, so the cost grows with the
            // total number of users.
            foreach (ApplicationUser user in await _userManager.Users.ToListAsync())
            {
                if ((await _userManager.GetRolesAsync(user.Id)).Contains("Administrator"))
                {
                    administratorUsers.Add(user);
                }
            }

            var notifiedUserIds = new List<string>();
            administratorUsers.ForEach((user) =>
                notifiedUserIds.Add(user.Id));

            if (users != null && users.Any())
            {
                // Assignment ids are trimmed before merging, and Distinct then removes overlaps.
                // For example, admins A and B plus assignments "B" and " C" give A, B, C. Without
                // any assignments, only the admin ids are used.
                notifiedUserIds.AddRange(users.Select(user => user.UserId.Trim()));
                notifiedUserIds = notifiedUserIds.Distinct().ToList();
            }

            var connectedDevices = AdbHelper.GetConnectedDevices(false);
            await _gatewayHubContext.Clients.Groups(notifiedUserIds).AdbConnectedDevices(connectedDevices);
        }
    }
}
