/*
 * Sets out the commands and queries for agent machines, which are mostly named by physical address
 * lists. It covers restart, shutdown, disconnect, clean, client update and deletion of inactive
 * machines, and reads machine, desktop and schedule data. It also hands out client installers as
 * file streams, pushes messages and update progress to the web client, and edits locations, screen
 * rotation, IP address and Android mode.
 */
using Zenlelin.Domain.Core.Enumerations;
using Zenlelin.Domain.Core.ViewModels.AndroidViewModels;
using Zenlelin.Domain.Core.ViewModels.MachineViewModels;
using Zenlelin.Domain.Core.ViewModels.ScheduleViewModels;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Zenlelin.Services.Interfaces
{
    public interface IClientService
    {
        Task RestartAsync(IList<string> machineAddresses);
        Task ShutDownAsync(IList<string> machineAddresses);
        Task<List<MachineStatus>> GetAllMachineDataAsync();
        /// <summary>
        /// Both data reads return a bare Task and take a contextId, so the gathered data does not
        /// come back through the return value.
        /// </summary>
        Task GetDesktopDataAsync(MachineData data, string contextId);
        Task GetScheduleDataAsync(ScheduleData data, string contextId);
        Task SetScheduleDataAsync(MachineScheduleViewModel scheduleViewModel);
        /// <summary>
        /// logOutUsers defaults to true, so a call with only the addresses also logs users out as
        /// part of the disconnect request.
        /// </summary>
        Task DisconnectAsync(IList<string> machineAddresses, bool logOutUsers = true);
        Task CleanByPhysicalAddressesAsync(IList<string> machineAddresses);
        Task UpdateClientsAsync(IList<string> machineAddresses, string source);

        /// <summary>
        /// Both download methods return a FileStream, which the caller must dispose. The Android
        /// one picks the file by APK file name.
        /// </summary>
        FileStream DownloadClient();
        FileStream DownloadAndroidClient(string apkFileName);
        Task UploadClientInstallerFile();
        /// <summary>
        /// Keeps the log archive that an agent posts (the request's first file) in Content/Logs.
        /// </summary>
        void SaveMachineLogs();
        /// <summary>
        /// The one synchronous query here, returning the server version as a string.
        /// </summary>
        string GetServerVersion();

        Task NotifyWebClient(string message);
        Task DeleteInactiveMachinesAsync(IList<string> physicalAddresses);
        /// <summary>
        /// Reports progress for one machine by MAC address as an int. The signature sets no range
        /// on it.
        /// </summary>
        Task NotifyWebClientWithUpdatePercentage(string macAddress, int percentage);
        Task RenameLocationAsync(string machineAddress, string newLocationName);
        Task EditLocationAsync(EditLocationViewModel editLocationModel);
        void ConnectDevice(ConnectDeviceViewModel deviceViewModel);
        Task RotateScreenAsync(string machineAddress, ScreenRotationMode screenRotationMode);
        Task SetIpAddressAsync(string machineAddress, string ipAddress);
        Task ChangeAndroidModeAsync(IList<string> machineAddresses, AndroidMode androidMode);
        Task NotifyWebClientWithConnectedDeviceAsync(string machineAddress);
        /// <summary>
        /// Unlike the other batch commands, this one is void and takes a List rather than an IList.
        /// </summary>
        void DownloadLogsFromAllMachines(List<string> physicalAddresses);
    }
}
