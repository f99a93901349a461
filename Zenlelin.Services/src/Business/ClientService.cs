/*
 * Sends commands to agent machines through a SignalR hub context and keeps the matching repository
 * records in step, using each machine's physical address and each user's id as group names. Most
 * public methods read the caller's id, name and company from the current-user service, check admin
 * rights or machine access through the unit of work, then make a hub call and log it. Installer
 * upload and download share a static lock for disk writes and compare installers with the server
 * version, which GetServerVersion reads from the registry and decrypts. Removing a user's machines
 * rewrites machine, user and monitor relations before the monitor cache is told to notify the
 * users involved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using AutoMapper;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using Microsoft.AspNet.SignalR;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Infrastructure.Interfaces;
using Zenlelin.Services.Constants;
using Zenlelin.Services.Interfaces;
using log4net;
using Zenlelin.Common;
using Zenlelin.Common.Comparers;
using Zenlelin.Common.Domain.Constants;
using Zenlelin.Common.Domain.Constants.Licensing;
using Zenlelin.Common.Domain.Enums;
using Zenlelin.Common.Encryption;
using Zenlelin.Domain.Core.Exceptions;
using Zenlelin.Domain.Core.Constants.Web;
using Zenlelin.Domain.Core.Enumerations;
using Zenlelin.Domain.Core.Helpers;
using Zenlelin.Domain.Core.ViewModels.AndroidViewModels;
using Zenlelin.Domain.Core.ViewModels.MachineViewModels;
using Zenlelin.Domain.Core.ViewModels.ScheduleViewModels;
using System.Web;
using File = System.IO.File;

namespace Zenlelin.Services.Business
{
    public class ClientService : IClientService
    {
        /// <summary>
        /// Static, so every instance shares the same lock. IsSaved and the installer copy in
        /// UploadClientInstallerFile both take it, which keeps two requests in one process from
        /// writing the installer or log files at the same moment.
        /// </summary>
        private static readonly object _writeLocker = new object();
        /// <summary>
        /// Compares the server version with an installer version. Both validators treat any result
        /// other than 0 as a mismatch.
        /// </summary>
        private readonly VersionComparer _versionComparer = new VersionComparer();

        private readonly ICurrentUserDataService _currentUserDataService;
        private readonly IHubContext _gatewayHubContext;
        private readonly IMonitorCache _monitorCache;
        private readonly IUnitOfWork _unitOfWork;
        private readonly IUserDapperService _userDapperService;
        private readonly IApplicationService _applicationService;
        private readonly IMachineService _machineService;

        private readonly IMapper _mapper;
        private readonly UserManager<ApplicationUser> _userManager;
        private readonly ILog _log;

        public ClientService(IUnitOfWork unitOfWork,
                             IHubContext gatewayHubContext,
                             ICurrentUserDataService currentUserDataService,
                             IMonitorCache monitorCache,
                             IUserDapperService userDapperService,
                             IApplicationService applicationService,
                             IMachineService machineService,
                             IMapper mapper,
                             UserManager<ApplicationUser> userManager,
                             log4net.ILog log)
        {
            _unitOfWork = unitOfWork;
            _gatewayHubContext = gatewayHubContext;
            _currentUserDataService = currentUserDataService;
            _monitorCache = monitorCache;
            _userDapperService = userDapperService;
            _applicationService = applicationService;
            _machineService = machineService;
            _mapper = mapper;
            _userManager = userManager;
            _log = log;
        }

        public async Task RestartAsync(IList<string> machineAddresses)
        {
            // Each physical address is a group name, so every connected agent that joined one of
            // these groups receives the call.
            await _gatewayHubContext.Clients.Groups(machineAddresses).Restart();
            _log.Info($"RestartAsync - Restarted machines {string.Join(", ", machineAddresses)} by user {_currentUserDataService.UserName.Value}");
        }

        public async Task ShutDownAsync(IList<string> machineAddresses)
        {
            await _gatewayHubContext.Clients.Groups(machineAddresses).ShutDown();
            _log.Info($"ShutDownAsync - Shut down machines {string.Join(", ", machineAddresses)} by user {_currentUserDataService.UserName.Value}");
        }

        public async Task<List<MachineStatus>> GetAllMachineDataAsync()
        {
            IEnumerable<Machine> machines;
            // Admins get every machine in their company. Other users get only the machines the
            // repository links to their user id.
            bool isAdmin = await _unitOfWork.UserRepository.CheckUserIsAdmin(_currentUserDataService.UserId.Value);

            if (isAdmin)
            {
                machines = await _unitOfWork.MachinesRepository.GetByCompanyAsync(_currentUserDataService.CompanyId.Value);
            }
            else
            {
                machines = await _unitOfWork.MachinesRepository.GetByUserAsync(_currentUserDataService.UserId.Value, true, true);
            }

            // ToList runs the cache filter once, so the Contains checks in the loop reuse one list
            // instead of filtering again for every machine.
            var activeMachines = _monitorCache.FilterActiveMachines(machines).ToList();
            var machineStatusList = new List<MachineStatus>();

            foreach (var machine in machines)
            {
                var isMachineActiveFromCache = activeMachines.Contains(machine);

                var monitorStatus = isMachineActiveFromCache ? MachineStatusEnum.Online : MachineStatusEnum.Offline;
                // Machines the cache sees as live report the current time as last seen. Offline
                // machines keep the timestamp stored on the record.
                var lastSeenDate = isMachineActiveFromCache ? DateTime.Now : machine.LastSeen;

                machineStatusList.Add(new MachineStatus
                {
                    PhysicalAddress = machine.PhysicalAddress,
                    Title = machine.Title ?? "Untitle",
                    Version = machine.Version,
                    Status = monitorStatus,
                    Monitors = machine.Monitors,
                    HostName = machine.HostName,
                    IpAddress = machine.IpAddress,
                    IsAndroid = machine.IsAndroid,
                    RotationMode = machine.RotationMode,
                    AndroidMode = machine.AndroidMode,
                    CategoryId = machine.CategoryId,
                    LastSeen = lastSeenDate
                });
            }

            return machineStatusList;
        }

        public async Task GetDesktopDataAsync(MachineData data, string contextId)
        {
            var context = _gatewayHubContext.Clients;
            // Replies to the one connection given by contextId rather than to a group, so only the
            // requester receives the desktop data.
            await context.Client(contextId).MachineDesktopData(data);
        }

        public async Task GetScheduleDataAsync(ScheduleData data, string contextId)
        {
            var context = _gatewayHubContext.Clients;
            await context.Client(contextId).ScheduleMachineData(data);
            // The null-conditional only guards the log line. Data has already been passed
            // unchanged to the hub call above.
            _log.Info($"GetScheduleDataAsync - machine {data?.PhysicalAddress}");
        }

        public async Task SetScheduleDataAsync(MachineScheduleViewModel machineScheduleViewModel)
        {
            // The view model is mapped to the MachineSchedule entity first, so agents receive the
            // domain shape and not the web model.
            var machineSchedule = _mapper.Map<MachineSchedule>(machineScheduleViewModel);

            await _gatewayHubContext.Clients.Groups(machineScheduleViewModel.PhysicalAddresses).SetMachineSchedule(machineSchedule);
            _log.Info($"SetScheduleDataAsync - machine {machineScheduleViewModel?.PhysicalAddresses} " +
                      $"by user {_currentUserDataService.UserName.Value}");
        }

        public async Task DisconnectAsync(IList<string> machineAddresses, bool logOutUsers = true)
        {
            // Blank or null addresses are rejected with an ArgumentException before any user
            // lookup or hub call takes place.
            ValidateMachineAdressesAreNotNull(machineAddresses);
            var applicationUser = await _userManager.FindByIdAsync(_currentUserDataService.UserId.Value);

            if (applicationUser == null)
            {
                throw new RecordNotFoundException(ExceptionMessagesWebConstants.UserNotFound);
            }

            // Users with the disconnect right make the agents log in again and leave every record
            // untouched. Other users get no hub call at all. Instead, their own machine and
            // monitor relations are removed through RemoveClientsAsync.
            if (applicationUser.HasAccessToDisconnectAgents)
            {
                await _gatewayHubContext.Clients.Groups(machineAddresses)
                    .ReloginDesktop("You disconnected from the server");

                _log.Info($"DisconnectAsync - disconnected machines {string.Join(", ", machineAddresses)} " +
                          $"by user {_currentUserDataService.UserName.Value}");
            }
            else
            {
                await RemoveClientsAsync(machineAddresses);
            }
        }

        public async Task CleanByPhysicalAddressesAsync(IList<string> machineAddresses)
        {
            // The attempt is logged before the admin check, so refused calls still leave a log
            // entry.
            _log.Info($"CleanByPhysicalAddressesAsync - cleaning machines {string.Join(", ", machineAddresses)} by user {_currentUserDataService.UserName.Value}");
            var currentUserId = _currentUserDataService.UserId.Value;

            var isUserAdmin = await _unitOfWork.UserRepository.CheckUserIsAdmin(currentUserId);

            if (!isUserAdmin)
            {
                throw new AccessForbiddenException(ExceptionMessagesWebConstants.NoPermissionAccessThisMachine);
            }

            IEnumerable<MachineMonitorsRelation> machineMonitorsRelations =
                await _unitOfWork.MonitorsRepository.GetMonitorsByMachineAsync(machineAddresses);

                // Grouping by machine sends a single CleanMonitors call per machine that carries
                // all of its monitor handlers. Example: relations (A,1), (A,2) and (B,1) give two
                // calls, A with [1,2] and B with [1].
                var monitorsByMachine = machineMonitorsRelations
                .GroupBy(machineMonitorsRelation => machineMonitorsRelation.MachinePhysicalAddress);

            foreach (var monitors in monitorsByMachine)
            {
                var monitorHandlers =
                    monitors.Select(x => x.MonitorHandler)
                        .ToArray();

                await _gatewayHubContext.Clients.Group(monitors.Key).CleanMonitors(monitorHandlers);

                _log.Info($"CleanByPhysicalAddressesAsync - cleaned machine {monitors.Key} by user {_currentUserDataService.UserName.Value}");
            }
        }

        public async Task UpdateClientsAsync(IList<string> machineAddresses, string source)
        {
            _log.Info($"UpdateClientsAsync - updating clients {string.Join(", ", machineAddresses)} with source {source} " +
                      $"by user {_currentUserDataService.UserName.Value}");
            // Only admins may push updates. Anyone else gets AccessForbiddenException, and nothing
            // is sent.
            var isUserAdmin = await _unitOfWork.UserRepository.CheckUserIsAdmin(_currentUserDataService.UserId.Value);

            if (!isUserAdmin)
            {
                throw new AccessForbiddenException(ExceptionMessagesWebConstants.NoPermissionAccessThisMachine);
            }

            string serverVersion = GetServerVersion();
            // The source is classified before the broadcast. An invalid local source throws here,
            // so no machine receives an update command.
            ClientInstallerSources installerSource = CheckClientInstallerFileSource(source, serverVersion);
                
            await _gatewayHubContext.Clients.Groups(machineAddresses).UpdateClient(serverVersion, installerSource, source);

            _log.Info($"UpdateClientsAsync - updated clients {string.Join(", ", machineAddresses)} with source {source} " +
                      $"by user {_currentUserDataService.UserName.Value}");
        }

        /// <summary>
        /// An installer under the application's Content/Installers folder, by its path format and name.
        /// </summary>
        private static string InstallerFilePath(string pathFormat, string name)
        {
            // string.Format places the name, which is a version or a file name, into the path
            // format. The result is then joined to the application base directory.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, string.Format(pathFormat, name));
        }

        public FileStream DownloadClient()
        {
            _log.Info("DownloadClient - downloading client");
            string serverVersion = GetServerVersion();
            // The file name is built from the current server version, so only the installer that
            // matches the running server is served.
            string absolutePath = Path.GetFullPath(InstallerFilePath(WebConstants.RenmeMexInstallerPath, serverVersion));

            if (!File.Exists(absolutePath))
            {
                throw new FileNotFoundException(ExceptionMessagesWebConstants.ClientInstallationNotFound);
            }

            // The stream is opened read-only and handed to the caller, who owns it and must
            // dispose it.
            var fileStream = new FileStream(absolutePath, FileMode.Open, FileAccess.Read);
            _log.Info("DownloadClient - downloaded client");

            return fileStream;
        }

        public FileStream DownloadAndroidClient(string apkFileName)
        {
            _log.Info("DownloadAndroidClient - downloading client");

            // The name must equal its own file-name part, so any name that contains a directory
            // part is refused. Example: "sub/app.apk" yields "app.apk", which differs, so the call
            // throws. ".." is checked separately because GetFileName returns it unchanged.
            // Rejected names get the same not-found message as missing files.
            if (apkFileName != Path.GetFileName(apkFileName) || apkFileName == "..")
            {
                throw new FileNotFoundException(ExceptionMessagesWebConstants.ClientInstallationNotFound);
            }

            string absolutePath = Path.GetFullPath(InstallerFilePath(WebConstants.AndroidAgentInstallerPath, apkFileName));

            if (!File.Exists(absolutePath))
            {
                throw new FileNotFoundException(ExceptionMessagesWebConstants.ClientInstallationNotFound);
            }

            var fileStream = new FileStream(absolutePath, FileMode.Open, FileAccess.Read);
            _log.Info("DownloadAndroidClient - downloaded client");

            return fileStream;
        }

        public async Task UploadClientInstallerFile()
        {
            _log.Info($"UploadClientInstallerFile - uploading file by user {_currentUserDataService.UserName.Value}");
            // HttpContext.Current is only set on a request thread, so this method depends on being
            // called while an upload request is being handled.
            string path = HttpContext.Current.Server.MapPath("~/Content/Installers/");
            var httpRequest = HttpContext.Current.Request;

            if (httpRequest.Files.Count > 0)
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                string serverVersion = GetServerVersion();
                // Only the first posted file is handled. Any others in the request are ignored.
                HttpPostedFile postedFile = httpRequest.Files.Get(0);
                string extension = Path.GetExtension(postedFile.FileName);
                // The extension match is exact and case-sensitive. A file with any other
                // extension, including ".EXE", falls through both branches and is dropped without
                // an error.
                if (extension.Equals(".exe"))
                {
                    // This first check reads the version from the uploaded file name. A second
                    // check after saving reads the version embedded in the executable.
                    ValidateInstallerVersionFromFileName(postedFile.FileName, serverVersion);
                    // The stored name always carries the server version, whatever the uploaded
                    // file was called. DownloadClient and CheckClientInstallerFileSource locate
                    // the installer by this version.
                    string fileName = $"RenmeMex-Setup-v{serverVersion}.exe";
                    string filePath = path + fileName;
                    // Saving to a .tmp path first means the live installer is replaced only after
                    // the embedded version passes the check.
                    string tempFilePath = filePath + ".tmp";

                    if (IsSaved(postedFile, tempFilePath))
                    {
                        // Reads the version resource from the saved temporary file, which is why
                        // the file has to be on disk before this check can run.
                        var installerAssembly = System.Diagnostics.FileVersionInfo.GetVersionInfo(tempFilePath);
                        var installerVersion = installerAssembly.FileVersion;
                        try
                        {
                            ValidateInstallerVersion(installerVersion, serverVersion);
                        }
                        catch
                        {
                            // A failed version check removes the temporary file, then rethrows so
                            // the caller sees the mismatch.
                            File.Delete(tempFilePath);
                            throw;
                        }
                        lock (_writeLocker)
                        {
                            // Overwrites any existing installer of the same version while holding
                            // the shared write lock.
                            File.Copy(tempFilePath, filePath, true);
                        }
                        File.Delete(tempFilePath);
                        await _applicationService.NotifyUserWithMessageAsync("File uploaded.", ApplicationNotificationTypes.Success);
                        var settings = new ServerSettings();
                        settings.UpdateFileName = fileName;
                        _log.Info($"UploadClientInstallerFile - file {fileName} uploaded by user {_currentUserDataService.UserName.Value}");
                    }
                }
                else if (extension.Equals(".apk"))
                {
                    // GetFileName drops any client-side directory part. APK files keep their own
                    // name, get no version check and are written straight to their final path.
                    string apkFileName = Path.GetFileName(postedFile.FileName);
                    string filePath = path + apkFileName;

                    if (IsSaved(postedFile, filePath))
                    {
                        await _applicationService.NotifyUserWithMessageAsync("File uploaded.", ApplicationNotificationTypes.Success);
                        var settings = new ServerSettings();
                        settings.UpdateApkFileName = apkFileName;
                        _log.Info($"UploadClientInstallerFile - Apk file {apkFileName} uploaded");
                    }
                }
            }
            else
            {
                // A request that carries no files at all fails with a plain Exception.
                throw new Exception("Client installation file didn't upload.");
            }
        }

        public async Task NotifyWebClientWithUpdatePercentage(string macAddress, int percentage)
        {
            // The current user's id is also their group name, so the percentage reaches that
            // user's open web sessions.
            string userId = _currentUserDataService.UserId.Value;

            var model = new UpdateClientPercentageViewModel
            {
                MacAddress = macAddress,
                Percentage = percentage
            };

            await _gatewayHubContext.Clients.Group(userId).NotifyWebClientWithUpdatePercentage(model);
        }

        public async Task DeleteInactiveMachinesAsync(IList<string> physicalAddresses)
        {
            // Throws before anything is deleted if any listed address belongs to a machine that is
            // currently active.
            await ValidateAddressesAreInactiveAsync(physicalAddresses);
            await _unitOfWork.MachinesRepository.DeleteRangeAsync(physicalAddresses);
            _log.Info($"DeleteInactiveMachinesAsync - deleted machines {string.Join(", ", physicalAddresses)}");
        }

        public async Task NotifyWebClient(string message)
        {
            var usersMachineAssignments = await _unitOfWork.MachinesRepository.SelectUsersMachineAssignmentsByUserAsync(_currentUserDataService.UserId.Value);
            // Gathers the users assigned to the caller's machines. Their ids serve as group names,
            // so each of those users' web sessions receives the message.
            var userIds = usersMachineAssignments.ToList().Select(user => user.UserId).ToList();
            userIds = userIds.Distinct().Select(userId => userId.Trim()).ToList();
            await _gatewayHubContext.Clients.Groups(userIds).ClientUpdateNotification(message);
        }

        public async Task RenameLocation(string machineAddress, string newLocationName)
        {
            await _gatewayHubContext.Clients.Group(machineAddress).RenameLocation(newLocationName);
            _log.Info($"RenameLocation - renamed machine {machineAddress} to {newLocationName}");
        }

        public string GetServerVersion()
        {
            // A null or empty registry value is returned as is, without being decrypted.
            string serverVersion = RegistryHelper.GetEncryptedServerVersion();

            if (!string.IsNullOrEmpty(serverVersion))
            {
                serverVersion = EncDec.Decrypt(serverVersion, true, LicensingConstants.EncDecRenmeMexSecretKey);
            }

            return serverVersion;
        }

        public void SaveMachineLogs()
        {
            var httpRequest = HttpContext.Current.Request;
            // Fails with ArgumentException when the request carries no file.
            var postedFile = httpRequest.Files.Count > 0 ? httpRequest.Files.Get(0) : throw new ArgumentException(ExceptionMessages.FileNotFound);
            string path = HttpContext.Current.Server.MapPath("~/Content/Logs/");
            // CreateDirectory does nothing if the folder already exists, so calling it on every
            // save is harmless.
            Directory.CreateDirectory(path);
            // Path.GetFileName keeps the agent's name from leaving the folder.
            if (IsSaved(postedFile, path + Path.GetFileName(postedFile.FileName)))
            {
                // The machine address is read from the posted form only for this log line.
                _log.Info($"SaveMachineLogs - saved logs {postedFile.FileName} of machine {httpRequest.Form["machinePhysicalAddress"]}");
            }
        }

        public void DownloadLogsFromAllMachines(List<string> physicalAddresses)
        {
            // The hub call's task is not awaited, so the method returns once the send has been
            // started.
            _gatewayHubContext.Clients.Groups(physicalAddresses).DownloadLogs();
            _log.Info($"DownloadLogsFromAllMachines - downloaded logs for machines: {string.Join(", ", physicalAddresses)}");

        }

        private bool IsSaved(HttpPostedFile postedFile, string filePath)
        {
            // Write failures are logged and reported as false rather than thrown. Callers then
            // skip their success steps, and the upload ends without an error.
            try
            {
                lock (_writeLocker)
                {
                    postedFile.SaveAs(filePath);
                }

                return true;
            }
            catch (Exception err)
            {
                _log.Error(err.Message, err);
            }

            return false;
        }

        private void ValidateInstallerVersionFromFileName(string filePath, string serverVersion)
        {
            string mismatchMessage = null;
            try
            {
                // Matches a "v" (or "V", given IgnoreCase) followed by digits, then greedily any
                // characters up to the last "exe" with one character before it. Example:
                // "Setup-v1.2.3.exe" matches "v1.2.3.exe". Substring(1, 10 - 5) drops the leading
                // "v" and the trailing ".exe", leaving "1.2.3".
                string regExVersion = @"v\d+.+(.exe)";
                Match filePathVersion = Regex.Match(filePath, regExVersion, RegexOptions.IgnoreCase);

                if (filePathVersion.Success)
                {
                    string installerVersion = filePathVersion.Value.Substring(1, filePathVersion.Value.Length - 5);
                    // new Version throws on text it cannot parse. The catch below logs such
                    // failures only, so they do not stop the upload.
                    var version = new Version(serverVersion);
                    var currentInstallerVersion = new Version(installerVersion);

                    if (_versionComparer.Compare(version, currentInstallerVersion) != 0)
                    {
                        mismatchMessage = $"The installer version should be the same as sevrer version. Server version: {serverVersion}, installer which you loaded version: {installerVersion}";
                    }
                }
                else
                {
                    // A name without a version only notifies the user. The upload continues, and
                    // the embedded-version check still applies.
                    _applicationService.NotifyUserWithMessageAsync("The installer version is not specified in file name.", ApplicationNotificationTypes.Error);
                }
            }
            catch (Exception err)
            {
                _log.Error(err.Message, err);
            }

            // The throw sits outside the try, so the catch above cannot swallow a confirmed
            // mismatch.
            if (mismatchMessage != null)
            {
                throw new ArgumentException(mismatchMessage);
            }
        }

        private void ValidateInstallerVersion(string installerVersion, string serverVersion)
        {

            // new Version throws for a null or ill-formed string, for example an executable with
            // no FileVersion. In the upload path that exception also deletes the temporary file.
            var version = new Version(serverVersion);
            var currentInstallerVersion = new Version(installerVersion);

            if (_versionComparer.Compare(version, currentInstallerVersion) != 0)
            {
                throw new ArgumentException($"The installer version should be the same as sevrer version. Server version: {serverVersion}, installer which you loaded version: {installerVersion}");
            }
        }

        private async Task ValidateAddressesAreInactiveAsync(IList<string> physicalAddresses)
        {
            // Activity is checked only against the company's machines. Listed addresses outside
            // the company are not looked at here.
            var machines =
                await _unitOfWork.MachinesRepository.GetByCompanyAsync(_currentUserDataService.CompanyId.Value);

            var activeMachines = _monitorCache.FilterActiveMachines(machines);

            // Passes only when no active machine's address appears in the list. Example: active
            // {A} with list [A,B] finds A and throws.
            if (!activeMachines.All(machine => physicalAddresses.All(address => address != machine.PhysicalAddress)))
            {
                throw new InvalidOperationException(ExceptionMessagesWebConstants.DeletionOfActiveMachinesNotAllowed);
            }
        }

        public async Task RenameLocationAsync(string machineAddress, string newLocationName)
        {
            _log.Info($"RenameLocationAsync - renaming machine {machineAddress} to {newLocationName} by user {_currentUserDataService.UserName.Value}");
            await _gatewayHubContext.Clients.Group(machineAddress).RenameLocationAsync(newLocationName);
        }

        public async Task EditLocationAsync(EditLocationViewModel editLocationModel)
        {
            // Only changed values trigger work. The rename hub call here is not awaited, but the
            // category reassignment is.
            if (editLocationModel.LocationName != editLocationModel.PreviousLocationName)
            {
                _log.Info($"EditLocationAsync - editing machine {editLocationModel?.MachineAddress} " +
                          $"location name from {editLocationModel.PreviousLocationName} to {editLocationModel?.LocationName} " +
                          $"by user {_currentUserDataService.UserName.Value}");
                _gatewayHubContext.Clients.Group(editLocationModel.MachineAddress).RenameLocationAsync(editLocationModel.LocationName);
            }

            // A changed category is stored through the machine service rather than sent as a hub
            // message.
            if (editLocationModel.CategoryId != editLocationModel.PreviousCategoryId)
            {
                _log.Info($"EditLocationAsync - editing machine {editLocationModel?.MachineAddress} from category " +
                          $"{editLocationModel?.PreviousCategoryId} to category {editLocationModel?.CategoryId} " +
                          $"by user {_currentUserDataService.UserName.Value}");
                await _machineService.AssignDeviceToCategoryAsync(editLocationModel.MachineAddress, editLocationModel.CategoryId);
            }
        }

        public void ConnectDevice(ConnectDeviceViewModel deviceViewModel)
        {
            _log.Info($"ConnectDeviceAsync - machine {deviceViewModel?.LocationName} to category with " +
                      $"Id {deviceViewModel.CategoryId} by user {_currentUserDataService.UserName.Value}");
            // A new code is generated on every connect. The plain code is written to disk, and
            // only the encrypted form is sent out.
            string privateCode = GenerateAndStoreEncryptedPrivateKey();
            // The same payload goes to both the Android and the desktop hub method on the group
            // named by the device code, so either kind of agent listening on that code receives
            // it.
            _gatewayHubContext.Clients.Group(deviceViewModel.Code).ConnectAndroidDevice(_currentUserDataService.UserName.Value.ToString(), deviceViewModel.LocationName, privateCode, deviceViewModel.CategoryId);
            _gatewayHubContext.Clients.Group(deviceViewModel.Code).ConnectDevice(_currentUserDataService.UserName.Value.ToString(), deviceViewModel.LocationName, privateCode, deviceViewModel.CategoryId);
        }

        public async Task RotateScreenAsync(string machineAddress, ScreenRotationMode screenRotationMode)
        {
            _log.Info($"RotateScreenAsync - machine {machineAddress} to rotation mode {screenRotationMode} by user " +
                      $"{_currentUserDataService.UserName.Value}");
            // Access is checked before the database update, so a refused call changes nothing. The
            // stored mode is written before the hub call, so it is saved even when the machine is
            // offline.
            var hasAccessToScreen = await _unitOfWork.MachinesRepository.CheckUserMachineAccessAsync(_currentUserDataService.UserId.Value, machineAddress);

            if (!hasAccessToScreen)
            {
                throw new AccessRestrictedException(ExceptionMessagesWebConstants.NoAccessToScreen);
            }

            await _unitOfWork.MachinesRepository.UpdateRotationModeAsync(machineAddress, screenRotationMode);

            await _gatewayHubContext.Clients.Group(machineAddress).RotateScreenAsync(screenRotationMode);
        }

        public async Task SetIpAddressAsync(string machineAddress, string ipAddress)
        {
            _log.Info($"SetIpAddressAsync - Setting machine {machineAddress} to IP address {ipAddress}");
            // An unknown address returns quietly with only the first log entry. Unlike rotation,
            // this change is stored on the record only and no hub call is made.
            Machine machine = await _unitOfWork.MachinesRepository.GetOneAsync(machineAddress);

            if (machine != null)
            {
                var hasAccessToScreen = await _unitOfWork.MachinesRepository.CheckUserMachineAccessAsync(_currentUserDataService.UserId.Value, machineAddress);

                if (!hasAccessToScreen)
                {
                    throw new AccessRestrictedException(ExceptionMessagesWebConstants.NoAccessToScreen);
                }
                
                machine.IpAddress = ipAddress;
                await _unitOfWork.MachinesRepository.RefreshAsync(machine);
                _log.Info($"SetIpAddressAsync - Set machine {machineAddress} to IP address {ipAddress}");
            }
        }

        public async Task ChangeAndroidModeAsync(IList<string> machineAddresses, AndroidMode androidMode)
        {
            // Each address is handled on its own. Unknown or non-Android machines are skipped
            // silently after the log line, and the rest are still updated.
            foreach (string machineAddress in machineAddresses)
            {
                _log.Info($"ChangeAndroidModeAsync - machine {machineAddress} to android mode {androidMode} by user " +
                          $"{_currentUserDataService.UserName.Value}");
                Machine machine = await _unitOfWork.MachinesRepository.GetOneAsync(machineAddress);

                if (machine is null)
                {
                    continue;
                }

                if (machine.IsAndroid == false)
                {
                    continue;
                }

                machine.AndroidMode = androidMode;
                await _unitOfWork.MachinesRepository.RefreshAsync(machine);

                await _gatewayHubContext.Clients.Group(machineAddress).ChangeAndroidModeAsync(androidMode);
            }
        }

        public async Task NotifyWebClientWithConnectedDeviceAsync(string machineAddress)
        {
            string userId = _currentUserDataService.UserId.Value;

            await _gatewayHubContext.Clients.Group(userId).DeviceConnected(machineAddress);
        }

        private async Task ServerDownloadedInstaller(string physicalAddress)
        {
            // The caller must have access to the machine before it is told to download the
            // installer for the current server version.
            var hasAccessToScreen = await _unitOfWork.MachinesRepository.CheckUserMachineAccessAsync(_currentUserDataService.UserId.Value, physicalAddress);

            if (!hasAccessToScreen)
            {
                throw new AccessForbiddenException(ExceptionMessagesWebConstants.NoPermissionAccessThisMachine);
            }

            string serverVersion = GetServerVersion();
            await _gatewayHubContext.Clients.Group(physicalAddress).DownloadFromServer(serverVersion);
        }

        private ClientInstallerSources CheckClientInstallerFileSource(string source, string serverVersion)
        {
            // Starts as Remote. Any source beginning with the HTTP scheme constant, compared
            // case-insensitively, stays Remote and is not checked further. A null source throws at
            // ToLower.
            var sourceType = ClientInstallerSources.Remote;

            if (!source.ToLower().StartsWith(CommonConstants.HttpUriSchema.ToLower()))
            {
                // An existing local path is accepted as an API-server source.
                bool isFilePath = File.Exists(source);
                sourceType = ClientInstallerSources.RenmemexAPIServer;

                if (!isFilePath)
                {
                    // Otherwise the source is resolved inside the installers folder. An .apk is
                    // looked up by its own name. An .exe is looked up by the server version,
                    // whatever its name. Any other extension always fails. Example: "agent.apk" is
                    // valid only if that file exists in the Android installer folder.
                    string extension = Path.GetExtension(source);
                    bool isServerInstallerFilePath = false;

                    if (extension == ".apk")
                    {
                        isServerInstallerFilePath =
                            File.Exists(InstallerFilePath(WebConstants.AndroidAgentInstallerPath, source));
                    }
                    else if (extension == ".exe")
                    {
                        isServerInstallerFilePath  =
                            File.Exists(InstallerFilePath(WebConstants.RenmeMexInstallerPath, serverVersion));
                    }

                    sourceType = ClientInstallerSources.RenmemexAPIServer;

                    if (!isServerInstallerFilePath)
                    {
                        _log.Error("Wrong client installer source!");
                        throw new Exception("Wrong client installer source!");
                    }
                }
            }

            return sourceType;
        }

        private string GenerateAndStoreEncryptedPrivateKey()
        {
            // 36 characters. Each of the 10 picks takes 4 random bytes as an unsigned int modulo
            // 36. Example: a value of 100 gives 100 % 36 = 28, which selects '2' (A–Z take indices
            // 0–25 and the digits take 26–35).
            const string allowedChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            var codeChars = new char[10];

            using (var random = RandomNumberGenerator.Create())
            {
                var buffer = new byte[4];

                for (int i = 0; i < codeChars.Length; i++)
                {
                    random.GetBytes(buffer);
                    codeChars[i] = allowedChars[(int)(BitConverter.ToUInt32(buffer, 0) % (uint)allowedChars.Length)];
                }
            }

            string generatedPrivateCode = new string(codeChars);

            Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data"));
            // The file is overwritten on each call, so it holds only the latest generated code.
            using (var outputFile = new StreamWriter(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data\\privateCode.txt")))
            {
                outputFile.Write(generatedPrivateCode);
            }

            // The encrypted form uses the same key that GetServerVersion uses for decryption.
            return EncDec.Encrypt(generatedPrivateCode, true, LicensingConstants.EncDecRenmeMexSecretKey);
        }

        private async Task RemoveClientsAsync(IList<string> machineAddresses)
        {
            ValidateMachineAdressesAreNotNull(machineAddresses);
            // The related users are gathered before any relation is removed, so the users who just
            // lost these machines can still be found and notified at the end.
            var usersRelatedToMachines = _unitOfWork.MachinesRepository.SelectUsersRelatedToMachines(machineAddresses.ToList(), true);

            foreach (var machineAddress in machineAddresses)
            {
                // Passing null clears the machine's category assignment.
                await _machineService.AssignDeviceToCategoryAsync(machineAddress, null);

                var machine = await _unitOfWork.MachinesRepository.GetOneAsync(machineAddress);
                // When the caller owns the machine, ownership passes to the first administrator
                // found in the caller's company.
                if (machine.UserId == _currentUserDataService.UserId.Value)
                {
                    var adminId = (await _unitOfWork.UserRepository.GetUsersByRoleAsync(Convert.ToInt32(UserRole.Administrator), _currentUserDataService.CompanyId.Value, true)).FirstOrDefault();
                    await _unitOfWork.MachinesRepository.UpdateUserAsync(machineAddress, adminId);
                }

                // Removes only the caller's own link to the machine. Other users' links are left
                // in place.
                var userMachineRelation = new UserMachineRelation
                {
                    UserId = _currentUserDataService.UserId.Value,
                    MachinePhysicalAddress = machineAddress
                };

                await _unitOfWork.MachinesRepository.RemoveUserMachineRelationAsync(userMachineRelation);
            }

            IEnumerable<MachineMonitorsRelation> machineMonitorsRelations =
                await _unitOfWork.MonitorsRepository.GetMonitorsByMachineAsync(machineAddresses);

            // Drops the caller's link to every monitor on the given machines, matching the machine
            // links removed above.
            foreach (var machineMonitorRelation in machineMonitorsRelations)
            {
                var userMonitorRelation = new UserMonitorRelation()
                {
                    UserId = _currentUserDataService.UserId.Value,
                    MachinePhysicalAddress = machineMonitorRelation.MachinePhysicalAddress,
                    MonitorHandler = machineMonitorRelation.MonitorHandler
                };

                await _unitOfWork.MonitorsRepository.RemoveUserMonitorRelationAsync(userMonitorRelation);
            }

            // The cache is notified only when at least one related user was found.
            if (usersRelatedToMachines != null && usersRelatedToMachines.Any())
            {
                await _monitorCache.OnCacheChangedNotifyUsers(usersRelatedToMachines.ToList());
            }
        }

        private void ValidateMachineAdressesAreNotNull(IList<string> machineAddresses)
        {
            // A null or whitespace entry gives ArgumentException. A null list itself throws from
            // Any before this check.
            bool hasNullOrWhiteSpacePhysicalAddress = machineAddresses.Any(string.IsNullOrWhiteSpace);

            if (hasNullOrWhiteSpacePhysicalAddress)
            {
                throw new ArgumentException(ExceptionMessagesWebConstants.NotSpecifiedPhysicalAddress);
            }
        }
    }
}
