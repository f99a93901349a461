/*
 * Sets out the control of Android devices and their display software. It covers wireless access,
 * connecting, disconnecting, reconnecting, rebooting and shutting down, starting, stopping,
 * restarting and configuring the display software, and updating the Android agent. It also handles
 * device keys and the upload and download of installer files. Most methods name the machine by
 * physicalAddress and the device by IP and return void. The ...ByServerAsync methods take only an
 * IP address and return a Task.
 */
using Zenlelin.Domain.Core.Common.MonitorKey;
using Zenlelin.Domain.Core.Enumerations;
using Zenlelin.Domain.Core.RealtimeInteraction.Notifications;
using Zenlelin.Domain.Core.ViewModels.AdbViewModels;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Zenlelin.Services.Interfaces
{
    public interface IAdbService
    {
        void EnableWirelessAccess(string physicalAddress, string device);
        void ConnectDevice(string physicalAddress, string ipadress);
        Task ConnectDeviceByServerAsync(string ipadress);
        void DisconnectDevice(string physicalAddress, string ipadress);
        Task DisconnectDeviceByServerAsync(string ipadress);
        /// <summary>
        /// Reconnecting takes a device key on top of the machine address and IP that ConnectDevice
        /// needs.
        /// </summary>
        void ReconnectDevice(string physicalAddress, string ipadress, string deviceKey);
        void RebootDevice(string physicalAddress, string ipadress);
        Task RebootDeviceByServerAsync(string ipAddress);
        Task ShutDownDeviceByServerAsync(string ipAddress);
        void StopSpacedesk(string physicalAddress, string ipadress);
        void StartSpacedesk(string physicalAddress, string ipadress);
        void RestartSpacedesk(string physicalAddress, string ipadress);
        Task RestartAgentApplicationAsync(string physicalAddress);
        /// <summary>
        /// Takes a list of IPs and an isDefault flag, where the configuration methods below take
        /// either one IP or a list.
        /// </summary>
        void UpdateSpacedesk(string physicalAddress, List<string> ipaddresses, bool isDefault);
        Task UpdateAndroidAgentAsync(IEnumerable<PhysicalAddressIpAddressViewModel> ipAddresses);
        /// <summary>
        /// The default configuration takes the server IP, one device key as a Guid and an encoding
        /// type as a string. UpdateSpacedeskConfiguration instead takes a whole config file as a
        /// string.
        /// </summary>
        void UpdateDefaultSpacedeskConfiguration(string physicalAddress, string ipadress, string serverIp, System.Guid deviceKey, string encodingType);
        void UpdateMultipleSpacedeskConfiguration(string physicalAddress, List<string> devicesIp, string serverIp, List<System.Guid> deviceKeys, string encodingType);
        void UpdateSpacedeskConfiguration(string physicalAddress, string ipadress, string configFile);
        /// <summary>
        /// These Get... and Check... members return void, so whatever they find does not reach the
        /// caller through the return value.
        /// </summary>
        void GetSpacedeskConfiguration(string physicalAddress, string ipadress);
        void GetSpacedeskStatus(string physicalAddress, string ipadress);
        void GetConnectedDevices(string physicalAddress);
        void GetConnectedDevicesToServer();
        void GetLocalIpAddress(string physicalAddress);
        void CheckDeviceAvailable(string physicalAddress, string ipadress);
        void RemoveDeviceFromList(string ipadress, List<string> physicalAddresses);
        /// <summary>
        /// The only device-key call that reports an outcome, as a bool.
        /// </summary>
        bool RegisterDeviceKey(string deviceKey, string ipadress);
        void NotifyUser(AdbNotification notification);
        bool UploadFile(string apkFileName);
        /// <summary>
        /// FileStream is IDisposable, so whoever takes the returned stream has to dispose it. The
        /// same holds for DownloadAndroidAgentFile.
        /// </summary>
        FileStream DownloadSpacedeskFile(bool isLatestVersion);
        FileStream DownloadAndroidAgentFile();
        void UpdateSpacedeskConfigurationForAllDevices(string physicalAddress, string serverIp, List<UpdateConfigurationDeviceViewModel> devices);
        void GetAllConnectedDevices(List<string> physicalAddresses);
        void RemoveDeviceKeysDuplicates(string physicalAddress, List<string> deviceKeys);
        /// <summary>
        /// Changes a device's state by IP to the given DeviceState value.
        /// </summary>
        Task SwitchDeviceStateByServerAsync(string ipAddress, DeviceState deviceState);
    }
}
