/*
 * Runs ADB and Spacedesk operations for a user and reports each outcome back as an AdbNotification
 * through WallsServerInteractionManager. Every public method has the same shape: it runs the
 * AdbService call on a thread-pool task, turns failure codes into exceptions, and sends either a
 * result message or an error message. Each notification's sender is the SignalRApiConstants name
 * of the operation. Because the catch blocks also notify, callers learn of failures through the
 * notification channel rather than through the returned task. The batch methods differ in how one
 * device's failure affects the rest of the list.
 */
using Zenlelin.Domain.Core.Constants.Desktop;
using Zenlelin.Domain.Core.RealtimeInteraction.Notifications;
using Zenlelin.Domain.Core.ViewModels.AdbViewModels;
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using AldeLix.Services.Adb;
using AldeLix.Constants;

namespace AldeLix.Walls.Managers
{
    public static class AdbSignalRInteractionManager
    {
        /// <summary>
        /// Every caller here fills Message and leaves Error null on success, and does the reverse
        /// on failure, so a receiver can tell the outcome by which field is set.
        /// </summary>
        private static async Task SendNotification(string userId, string sender, object message, string error, string physicalAddress = "")
        {
            var response = new AdbNotification { UserId = userId, Sender = sender, Message = message, Error = error, PhysicalAddress = physicalAddress };
            await WallsServerInteractionManager.SendAdbNotificationAsync(response);
        }
        public static async Task AdbGetConnectedDevices(string userId, string physicalAddress)
        {
            // Task.Run with an async lambda returns the inner task, so awaiting it waits until the
            // notification has been sent, not just until the ADB call has started.
            await Task.Run(async () =>
            {
                try
                {
                    var result = AdbService.GetConnectedDevices();
                    // The service result is passed through unchanged as the message, together with
                    // the caller's physicalAddress.
                    await SendNotification(userId, SignalRApiConstants.AdbGetConnectedDevices, result, null, physicalAddress);
                }
                catch (Exception ex)
                {
                    // The error path does not pass physicalAddress, so the parameter's default is
                    // used and only successful replies carry the caller's address.
                    await SendNotification(userId, SignalRApiConstants.AdbGetConnectedDevices, null, ex.Message);
                }
            });
        }
        public static async Task AdbEnableWirelessAccess(string userId, string device)
        {
            await Task.Run(async () =>
            {
                try
                {
                    var result = AdbService.EnableWirelessAccess(device);
                    // Any nonzero code from the service counts as failure; the thrown exception is
                    // caught below and its message becomes the error text.
                    if (result != 0)
                        throw new Exception("Invalid command");
                    await SendNotification(userId, SignalRApiConstants.AdbEnableWirelessAccess, "Success", null);
                }
                catch (Exception ex)
                {
                    await SendNotification(userId, SignalRApiConstants.AdbEnableWirelessAccess, null, ex.Message);
                }
            });

        }
        public static async Task AdbConnectDevice(string userId, string ipadress)
        {
            await Task.Run(async () =>
            {
                try
                {
                    var result = AdbService.ConnectDevice(ipadress);
                    // Only Connected and AlreadyConnected produce a success message;
                    // InvalidCommand and any other status fall through to the throw, so any status
                    // without its own case is reported as an invalid command.
                    switch (result)
                    {
                        case ConnectAdbStatus.Connected:
                            await SendNotification(userId, SignalRApiConstants.AdbConnectDevice, "The device was successfully connected", null);
                            break;
                        case ConnectAdbStatus.AlreadyConnected:
                            await SendNotification(userId, SignalRApiConstants.AdbConnectDevice, "Device already connected", null);
                            break;
                        case ConnectAdbStatus.InvalidCommand:
                        default:
                            throw new Exception("Invalid command");
                    }
                }
                catch (Exception ex)
                {
                    await SendNotification(userId, SignalRApiConstants.AdbConnectDevice, null, ex.Message);
                }
            });

        }
        public static async Task AdbDisconnectDevice(string userId, string ipadress)
        {
            await Task.Run(async () =>
            {
                try
                {
                    var result = AdbService.DisconnectDevice(ipadress);
                    if (result != 0)
                        throw new Exception("Invalid command");
                    await SendNotification(userId, SignalRApiConstants.AdbDisconnectDevice, "Success", null);
                }
                catch (Exception ex)
                {
                    await SendNotification(userId, SignalRApiConstants.AdbDisconnectDevice, null, ex.Message);
                }
            });
        }
        public static async Task AdbRemoveDeviceKeysDuplicates(string userId, List<String> deviceKeys)
        {
            await Task.Run(async () =>
            {
                try
                {
                    // The service call returns nothing here, so success is reported whenever it
                    // completes without throwing.
                    AdbService.AdbRemoveDeviceKeysDuplicates(deviceKeys);
                    await SendNotification(userId, SignalRApiConstants.AdbRemoveDeviceKeysDuplicates, "Success", null);
                }
                catch (Exception ex)
                {
                    await SendNotification(userId, SignalRApiConstants.AdbRemoveDeviceKeysDuplicates, null, ex.Message);
                }
            });
        }
        public static async Task AdbStartSpacedesk(string userId, string ipadress)
        {
            await Task.Run(async () =>
            {
                try
                {
                    // Start, stop and restart all target the same Spacedesk application name from
                    // AdbConstants, and all treat only a zero return as success.
                    var result = AdbService.StartApplication(ipadress, AdbConstants.SpacedeskApplicationName);
                    if (result != 0)
                        throw new Exception("Invalid command");
                    await SendNotification(userId, SignalRApiConstants.AdbStartSpacedesk, "Success", null);
                }
                catch (Exception ex)
                {
                    await SendNotification(userId, SignalRApiConstants.AdbStartSpacedesk, null, ex.Message);
                }
            });
        }
        public static async Task AdbStopSpacedesk(string userId, string ipadress)
        {
            await Task.Run(async () =>
            {
                try
                {
                    var result = AdbService.StopApplication(ipadress, AdbConstants.SpacedeskApplicationName);
                    if (result != 0)
                        throw new Exception("Invalid command");
                    await SendNotification(userId, SignalRApiConstants.AdbStopSpacedesk, "Success", null);
                }
                catch (Exception ex)
                {
                    await SendNotification(userId, SignalRApiConstants.AdbStopSpacedesk, null, ex.Message);
                }
            });
        }
        public static async Task AdbRestartSpacedesk(string userId, string ipadress)
        {
            await Task.Run(async () =>
            {
                try
                {
                    var result = AdbService.RestartApplication(ipadress, AdbConstants.SpacedeskApplicationName);
                    if (result != 0)
                        throw new Exception("Invalid command");
                    await SendNotification(userId, SignalRApiConstants.AdbRestartSpacedesk, "Success", null);
                }
                catch (Exception ex)
                {
                    await SendNotification(userId, SignalRApiConstants.AdbRestartSpacedesk, null, ex.Message);
                }
            });
        }

        public static async Task AdbRebootDevice(string userId, string ipadress)
        {
            await Task.Run(async () =>
            {
                try
                {
                    var result = AdbService.RebootDevice(ipadress);
                    if (result != 0)
                        throw new Exception("Invalid command");
                    await SendNotification(userId, SignalRApiConstants.AdbRebootDevice, "Success", null);
                }
                catch (Exception ex)
                {
                    await SendNotification(userId, SignalRApiConstants.AdbRebootDevice, null, ex.Message);
                }
            });
        }
        public static async Task AdbReconnectDevice(string userId, string ipadress, string deviceKey)
        {
            await Task.Run(async () =>
            {
                try
                {
                    var result = AdbService.ReconnectDevice(ipadress, deviceKey);
                    // ReconnectDevice returns a bool rather than an exit code, so false is the
                    // failure case.
                    if (!result)
                        throw new Exception("Invalid command");
                    await SendNotification(userId, SignalRApiConstants.AdbReconnectDevice, "Success", null);
                }
                catch (Exception ex)
                {
                    await SendNotification(userId, SignalRApiConstants.AdbReconnectDevice, null, ex.Message);
                }
            });
        }
        public static async Task AdbUpdateSpacedesk(string userId, List<string> ipaddresses, bool isDefault)
        {
            await Task.Run(async () =>
             {
                 try
                 {
                     // The package is fetched once before any device is touched; if the download
                     // fails, no device is updated and a single error is sent.
                     var isDownloaded = AdbService.DownloadSpacedeskFileFromServer(isDefault);
                     if (!isDownloaded)
                         throw new Exception("File was not downloaded");
                     // Devices are updated in list order, and each success sends its own
                     // notification with the address as the message. The first failure throws out
                     // of the loop, so the remaining addresses are left untouched and one error is
                     // sent that does not name the failed device.
                     foreach (var ipaddress in ipaddresses)
                     {
                         var result = await AdbService.UpdateApplication(ipaddress, AdbConstants.SpacedeskApkFile);
                         if (!result)
                             throw new Exception("Invalid command");
                         await SendNotification(userId, SignalRApiConstants.AdbUpdateSpacedesk, ipaddress, null);
                         // Blocks this pool thread for one second after each successful device
                         // before the next one starts.
                         Task.Delay(1000).Wait();
                     }
                 }
                 catch (Exception ex)
                 {
                     await SendNotification(userId, SignalRApiConstants.AdbUpdateSpacedesk, null, ex.Message);
                 }
             });

        }
        public static async Task AdbGetSpacedeskConfiguration(string userId, string ipadress)
        {
            await Task.Run(async () =>
             {
                 try
                 {
                     var result = AdbService.GetSpacedeskConfiguration(ipadress);
                     // Wrapping the result in an anonymous object gives the message a named
                     // Configuration field instead of a bare value.
                     await SendNotification(userId, SignalRApiConstants.AdbGetSpacedeskConfiguration, new { Configuration = result }, null);
                 }
                 catch (Exception ex)
                 {
                     await SendNotification(userId, SignalRApiConstants.AdbGetSpacedeskConfiguration, null, ex.Message);
                 }
             });
        }
        public static async Task AdbUpdateSpacedeskConfiguration(string userId, string ipadress, string configFile)
        {
            await Task.Run(async () =>
             {
                 try
                 {
                     var result = AdbService.UpdateSpacedeskConfiguration(ipadress, configFile);
                     // Here only -1 is treated as failure, unlike the zero-means-success checks
                     // above; any other return code reports success.
                     if (result == -1)
                         throw new Exception("Invalid command");
                     await SendNotification(userId, SignalRApiConstants.AdbUpdateSpacedeskConfiguration, "Success", null);
                 }
                 catch (Exception ex)
                 {
                     await SendNotification(userId, SignalRApiConstants.AdbUpdateSpacedeskConfiguration, null, ex.Message);
                 }
             });
        }
        public static async Task AdbUpdateDefaultSpacedeskConfiguration(string userId, string ipadress, string serverIp, string configFile, Guid deviceKey, string encodingType)
        {
            await Task.Run(async () =>
             {
                 try
                 {
                     var result = AdbService.UpdateDefaultSpacedeskConfiguration(ipadress, serverIp, configFile, deviceKey, encodingType);
                     if (result == -1)
                         throw new Exception("Invalid command");
                     // The success reply echoes the device address so the receiver can match it to
                     // the request.
                     await SendNotification(userId, SignalRApiConstants.AdbUpdateDefaultSpacedeskConfiguration, new { DeviceIpAddress = ipadress }, null);
                 }
                 catch (Exception ex)
                 {
                     await SendNotification(userId, SignalRApiConstants.AdbUpdateDefaultSpacedeskConfiguration, null, ex.Message);
                 }
             });
        }
        /// <summary>
        /// Unlike AdbUpdateSpacedesk, each device has its own try block, so a failure sends an
        /// error and the loop moves on to the next address. Successes and errors both use the
        /// AdbUpdateDefaultSpacedeskConfiguration sender.
        /// </summary>
        public static async Task AdbUpdateMultipleSpacedeskConfiguration(string userId, List<string> devicesIp, string serverIp, string configFile, List<Guid> deviceKeys, string encodingType)
        {
            await Task.Run(async () =>
            {
                foreach (var deviceIpAddress in devicesIp)
                {

                    try
                    {
                        // The key is chosen by the address's position in devicesIp, so deviceKeys
                        // must line up with it: for devicesIp [A, B] and keys [k1, k2], B finds
                        // index 1 and uses k2. IndexOf returns the first match, so a repeated
                        // address reuses the first key. A shorter deviceKeys list makes the lookup
                        // throw, which is caught as that device's error.
                        var result = AdbService.UpdateDefaultSpacedeskConfiguration(deviceIpAddress, serverIp, configFile, deviceKeys[devicesIp.IndexOf(deviceIpAddress)], encodingType);
                        if (result == -1)
                            throw new Exception("Invalid command");
                        await SendNotification(userId, SignalRApiConstants.AdbUpdateDefaultSpacedeskConfiguration, new { DeviceIpAddress = deviceIpAddress }, null);

                    }
                    catch (Exception ex)
                    {
                        await SendNotification(userId, SignalRApiConstants.AdbUpdateDefaultSpacedeskConfiguration, null, ex.Message);
                    }
                    // The two-second wait follows every device, whether it succeeded or failed,
                    // including the last one.
                    Task.Delay(2000).Wait();

                }
            });
        }
        public static async Task AdbUpdateSpacedeskConfigurationForAllDevices(string userId, string serverIp, string configFile, List<UpdateConfigurationDeviceViewModel> devices, string encodingType)
        {
            await Task.Run(async () =>
             {
                 try
                 {
                     // Per-device outcomes are keyed by IP address and sent together in one
                     // notification after the loop, rather than one notification per device.
                     var results = new Dictionary<string, bool>();
                     foreach (UpdateConfigurationDeviceViewModel device in devices)
                     {
                         // A missing or malformed DeviceKey is not an error: the parse exception
                         // is swallowed and the update runs with the initial Guid.Empty.
                         var deviceKeyGuid = Guid.Empty;
                         try
                         {
                             deviceKeyGuid = Guid.Parse(device.DeviceKey);
                         }
                         catch { }

                         // Only a -1 return is recorded as false; every other return code counts
                         // as true.
                         var result = AdbService.UpdateDefaultSpacedeskConfiguration(device.IpAddress, serverIp, configFile, deviceKeyGuid, encodingType);
                         if (result == -1)
                         {
                             // Dictionary.Add throws on a repeated IpAddress. That exception
                             // escapes to the outer catch and replaces the whole result set with a
                             // single error, even though the devices before it have already been
                             // updated.
                             results.Add(device.IpAddress, false);
                         }
                         else
                         {
                             results.Add(device.IpAddress, true);
                         }
                     }
                     await SendNotification(userId, SignalRApiConstants.AdbUpdateSpacedeskConfigurationForAllDevices, new { Results = results }, null);
                 }
                 catch (Exception ex)
                 {
                     await SendNotification(userId, SignalRApiConstants.AdbUpdateSpacedeskConfigurationForAllDevices, null, ex.Message);
                 }
             });
        }
        public static async Task AdbGetSpacedeskStatus(string userId, string ipadress)
        {
            await Task.Run(async () =>
             {
                 try
                 {
                     var result = AdbService.GetSpacedeskStatus(ipadress);
                     // The status is sent with the address echoed under a lowercase ipadress
                     // field.
                     await SendNotification(userId, SignalRApiConstants.AdbGetSpacedeskStatus, new { Status = result, ipadress = ipadress }, null);
                 }
                 catch (Exception ex)
                 {
                     await SendNotification(userId, SignalRApiConstants.AdbGetSpacedeskStatus, null, ex.Message);
                 }
             });
        }
        public static async Task AdbGetLocalIpAddress(string userId, string physicalAddress)
        {
            await Task.Run(async () =>
              {
                  try
                  {
                      // An address from configuration takes precedence; the detected local address
                      // is used only when GetIpFromConfig returns null.
                      var result = AdbService.GetIpFromConfig() ?? AdbService.GetLocalIpAdress();
                      await SendNotification(userId, SignalRApiConstants.AdbGetLocalIpAddress, new { IpAddress = result, physicalAddress }, null);
                  }
                  catch (Exception ex)
                  {
                      await SendNotification(userId, SignalRApiConstants.AdbGetLocalIpAddress, null, ex.Message);
                  }
              });
        }
        public static async Task AdbGetClientInfo(string userId, string machineTitle)
        {
            await Task.Run(async () =>
            {
                try
                {
                    // Unlike AdbGetLocalIpAddress, this reports the detected local address and
                    // ignores any configured one.
                    var result = AdbService.GetLocalIpAdress();
                    await SendNotification(userId, SignalRApiConstants.AdbGetClientInfo, new { MachineTitle = machineTitle, IpAddress = result }, null);
                }
                catch (Exception ex)
                {
                    await SendNotification(userId, SignalRApiConstants.AdbGetClientInfo, null, ex.Message);
                }
            });
        }
        public static async Task AdbCheckDeviceAvailable(string userId, string ipadress)
        {
            await Task.Run(async () =>
             {
                 try
                 {
                     // Whatever PingDevice returns is sent as Value alongside the address; the
                     // error branch is reached only if the call throws.
                     var result = AdbService.PingDevice(ipadress);
                     await SendNotification(userId, SignalRApiConstants.AdbCheckDeviceAvailable, new { Ipadress = ipadress, Value = result }, null);
                 }
                 catch (Exception ex)
                 {
                     await SendNotification(userId, SignalRApiConstants.AdbCheckDeviceAvailable, null, ex.Message);
                 }
             });
        }
    }
}
