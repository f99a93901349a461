/*
 * Drives the adb command-line tool for Android devices, most of it by filling placeholders in
 * command templates and handing the text to CLIHelper. The static constructor makes sure the adb
 * folder exists and downloads and unpacks the tool when its executable is missing. Wireless
 * connections follow a fixed order: enable TCP mode on the device by its serial, connect by IP,
 * then run per-IP commands such as reboot, app stop/start, APK install, and config push or pull.
 * Config pushes write one shared local file first, so a lock covers the write and the push
 * together. Registry helpers remove leftover device subkeys whose client IP matches an active
 * device's IP.
 */
using Ionic.Zip;
using AldeLix.Constants;
using AldeLix.Helpers;
using AldeLix.Walls.Managers;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using NesRegion = System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Xml;

namespace AldeLix.Services.Adb
{
    /// <summary>
    /// The class that handles everything that is related to adb service.
    /// </summary>
    public static class AdbService
    {
        /// <summary>
        /// Serializes downloads, because every call writes the same zip path.
        /// </summary>
        static readonly Object _lockAdbInstall;
        /// <summary>
        /// Shared by both config-push methods: the local config file is one path for all devices,
        /// so the write and the push that reads it must not interleave.
        /// </summary>
        static readonly object _lockAdbConfigFile;

        static AdbService()
        {
            _lockAdbInstall = new object();
            _lockAdbConfigFile = new object();
            // AdbFileName is used as a directory here, and later file names are simply appended to
            // it, so the files land inside it only if it ends with a path separator.
            if (!Directory.Exists(AdbConstants.AdbFileName))
            {
                Directory.CreateDirectory(AdbConstants.AdbFileName);
            }
            if (!File.Exists(AdbConstants.AdbFileName + AdbConstants.AdbExeFileName))
            {
                // Only WebException is swallowed, so a failed download does not turn into a
                // TypeInitializationException that would make the class unusable. Any other
                // exception from the install still escapes the static constructor.
                try
                {
                    InstallAdbTool();
                }
                catch (WebException)
                {
                }
            }
        }

        /// <summary>
        /// The Get Connected Devices method.
        /// </summary>
        /// <returns>A dictionary parsed from adb command to device, status</returns>
        public static Dictionary<string, string> GetConnectedDevices()
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            string output = CLIHelper.GetOutput(AdbConstants.AdbDevicesCommand);
            // Splitting on both '\n' and '\r' leaves empty entries for CRLF output, which the
            // filter drops. Skip(1) drops the header line adb prints before the device rows.
            List<string> rows = output.Split(new char[] { '\n', '\r' })
                .Where(t => !string.IsNullOrWhiteSpace(t))
                .Skip(1)
                .ToList();
            foreach (string row in rows)
            {
                // Each row is expected as serial, tab, state, e.g. "emulator-5554\tdevice" becomes
                // key "emulator-5554" with value "device". A row without a tab throws
                // IndexOutOfRangeException, and a repeated serial throws ArgumentException from
                // Add.
                string[] rowContent = row.Split(new char[] { '\t' });

                result.Add(rowContent[0], rowContent[1]);
            }

            return result;
        }

        /// <summary>
        /// The Install Adb tool method.
        /// </summary>
        public static void InstallAdbTool()
        {
            lock (_lockAdbInstall)
            {
                using (WebClient webClient = new WebClient())
                {
                    webClient.Headers.Add("Accept: text/html, application/xhtml+xml, */*");
                    webClient.Headers.Add("User-Agent: Mozilla/5.0 (compatible; MSIE 9.0; Windows NT 6.1; WOW64; Trident/5.0)");
                    // Any failure on the primary URL falls back to the reserve URL. If that also
                    // fails, its exception propagates to the caller, such as the static
                    // constructor.
                    try
                    {
                        webClient.DownloadFile(new Uri(AdbConstants.LatestAdbToolUrl), AdbConstants.AdbFileName + "adb.zip");
                    }
                    catch
                    {
                        webClient.DownloadFile(new Uri(AdbConstants.LatestAdbToolReserveUrl), AdbConstants.AdbFileName + "adb.zip");
                    }
                }
            }

            ExtractFilesFromZip();
        }

        private static void ExtractFilesFromZip()
        {
            using (ZipFile zip = ZipFile.Read(string.Concat(AdbConstants.AdbFileName, AdbConstants.AdbZipFileName)))
            {
                // Existing files are overwritten without prompting, so a reinstall replaces the
                // previous binaries in place.
                zip.ExtractAll(AdbConstants.AdbInstallationFileName, ExtractExistingFileAction.OverwriteSilently);
            }
        }

        /// <summary>
        /// The Enable Wireless Access method.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <returns> The process exit code.</returns>
        public static int EnableWirelessAccess(string device)
        {
            // The placeholder is filled with the device serial, not an IP, so this must run while
            // the device is reachable by serial, before ConnectDevice can use its IP.
            string enableTpcCommand = AdbConstants.AdbEnableTcpCommand.Replace(AdbTemplates.Device, device);
            int processExitCode = CLIHelper.ExecuteAdbCommand(enableTpcCommand);

            return processExitCode;
        }

        /// <summary>
        /// The Connect Device method.
        /// </summary>
        /// <param name="ipadress">The ipadress.</param>
        /// <returns>The connection status.</returns>
        public static ConnectAdbStatus ConnectDevice(string ipadress)
        {
            string connectCommand = AdbConstants.AdbConnectCommand.Replace(AdbTemplates.IpAddress, ipadress);
            string consoleResponse = CLIHelper.WaitGetOutput(connectCommand);

            // InvalidCommand is the fallback for any response that matches neither test below.
            ConnectAdbStatus connectAdbStatus = ConnectAdbStatus.InvalidCommand;

            // The AlreadyConnected test runs first so it takes precedence over the Connected test.
            // Split() with no arguments splits on whitespace and always yields at least one
            // element, so First() cannot throw.
            if (consoleResponse.Contains(AdbTemplates.AlreadyConnected))
            {
                connectAdbStatus = ConnectAdbStatus.AlreadyConnected;
            }
            else if (consoleResponse.Split().First().Contains(AdbTemplates.Connected))
            {
                connectAdbStatus = ConnectAdbStatus.Connected;
            }

            return connectAdbStatus;
        }

        /// <summary>
        /// The Disconnect Device method.
        /// </summary>
        /// <param name="ipadress">The ipadress.</param>
        /// <returns>The process exit code.</returns>
        public static int DisconnectDevice(string ipadress)
        {
            string disconnectCommand = AdbConstants.AdbDisconnectCommand.Replace(AdbTemplates.IpAddress, ipadress);
            int processExitCode = CLIHelper.ExecuteAdbCommand(disconnectCommand);

            return processExitCode;
        }
        /// <summary>
        /// The Reconnect Device method.
        /// </summary>
        /// <param name="ipadress">The ipadress.</param>
        /// <returns>Whether the device is connected.</returns>
        public static bool ReconnectDevice(string ipadress, string deviceKey)
        {
            ConnectAdbStatus connectAdbStatus = AdbService.ConnectDevice(ipadress);
            if (connectAdbStatus == ConnectAdbStatus.InvalidCommand)
            {
                AdbService.EnableWirelessAccess(deviceKey);
                connectAdbStatus = AdbService.ConnectDevice(ipadress);
            }
            bool result = connectAdbStatus != ConnectAdbStatus.InvalidCommand;

            return result;
        }

        /// <summary>
        /// The Reboot Device method.
        /// </summary>
        /// <param name="ipadress">The ipadress.</param>
        /// <returns>The process exit code.</returns>
        public static int RebootDevice(string ipadress)
        {
            string rebootCommand = AdbConstants.RebootDeviceCommand.Replace(AdbTemplates.IpAddress, ipadress);
            int processExitCode = CLIHelper.ExecuteAdbCommand(rebootCommand, 2000);

            return processExitCode;
        }

        /// <summary>
        /// The stop application method.
        /// </summary>
        /// <param name="ipadress">The ipadress.</param>
        /// <param name="applicationName">application Name.</param>
        /// <returns>The process exit code.</returns>
        public static int StopApplication(string ipadress, string applicationName)
        {
            // Both placeholders are replaced on every occurrence in the template.
            string stopApplicationCommand = AdbConstants.StopApplicationCommand.Replace(AdbTemplates.IpAddress, ipadress).Replace(AdbTemplates.Application, applicationName);
            int processExitCode = CLIHelper.ExecuteAdbCommand(stopApplicationCommand);

            return processExitCode;
        }

        /// <summary>
        /// The start application method.
        /// </summary>
        /// <param name="ipadress">The ipadress.</param>
        /// <param name="applicationName">application Name.</param>
        /// <returns>The process exit code.</returns>
        public static int StartApplication(string ipadress, string applicationName)
        {
            string stopApplicationCommand = AdbConstants.StartApplicationCommand.Replace(AdbTemplates.IpAddress, ipadress).Replace(AdbTemplates.Application, applicationName);
            int processExitCode = CLIHelper.ExecuteAdbCommand(stopApplicationCommand);

            return processExitCode;
        }

        /// <summary>
        /// The restart application method.
        /// </summary>
        /// <param name="ipadress">The ipadress.</param>
        /// <param name="applicationName">application Name.</param>
        /// <returns>The process exit code.</returns>
        public static int RestartApplication(string ipadress, string applicationName)
        {
            var exitCode = AdbService.StopApplication(ipadress, applicationName);

            // Only -1 from the stop command skips the start. Any other exit code, including a
            // nonzero one, still starts the app. The result is either that -1 or the start
            // command's code.
            if (exitCode != -1)
            {
                exitCode = AdbService.StartApplication(ipadress, applicationName);
            }

            return exitCode;
        }

        /// <summary>
        /// The install application method.
        /// </summary>
        /// <param name="ipaddress">The ipadress.</param>
        /// <param name="applicationPath">the updated application path.</param>
        /// <returns>Whether the installation succeeded.</returns>
        public async static Task<bool> UpdateApplication(string ipaddress, string applicationPath)
        {
            // Quoting keeps a path that contains spaces as a single argument after substitution
            // into the command.
            applicationPath = '"' + applicationPath + '"';
            string command = AdbConstants.InstallApkCommand
                .Replace(AdbTemplates.IpAddress, ipaddress)
                .Replace(AdbTemplates.Apk, applicationPath);
            string result = CLIHelper.WaitGetOutput(command);

            // The first run is not counted, so at most MaxAttemptsToUpdateSpacedesk + 1 installs
            // run. For example, with a limit of 3 there are up to 4 runs and three blocking
            // one-second waits. Success is judged only by the Success marker in the output, never
            // by an exit code.
            int counter = 0;
            while (!result.Contains(AdbTemplates.Success) && counter < AdbConstants.MaxAttemptsToUpdateSpacedesk)
            {
                counter++;
                Task.Delay(1000).Wait();
                result = CLIHelper.WaitGetOutput(command);
            }

            return result.Contains(AdbTemplates.Success);
        }

        /// <summary>
        /// The Download Spacedesk File From Server method.
        /// </summary>
        /// <param name="isLatest">if set to <c>true</c> [is latest].</param>
        /// <returns>A boolean represents if update succeeded.</returns>
        public static bool DownloadSpacedeskFileFromServer(bool isLatest)
        {
            return WallsServerInteractionManager.DownloadSpacedeskFile(isLatest);
        }

        /// <summary>
        /// The Get Ip Address method.
        /// </summary>
        /// <returns>The IP address.</returns>
        public static string GetLocalIpAdress()
        {
            IPHostEntry host;
            host = Dns.GetHostEntry(Dns.GetHostName());
            // Returns the first IPv4 address in the order DNS lists them and skips IPv6. Returns
            // an empty string when there is none, which still counts as whitespace for the
            // fallback test in UpdateDefaultSpacedeskConfiguration.
            foreach (var address in host.AddressList)
            {
                if (address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    return address.ToString();
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// The Get Ip Address From Config.
        /// </summary>
        /// <returns>The IP address.</returns>
        public static string GetIpFromConfig()
        {
            try
            {
                string applicationPath = GetApplicationPath();
                string serverConfigsFilePath = String.Format(GeneralConstants.ServerConfigsFilePath, applicationPath);
                // Returns null when the file is missing, when no matching setting exists, or on
                // any exception. An appSettings element without a "key" attribute, for example,
                // throws a NullReferenceException that the catch turns into null.
                if (File.Exists(serverConfigsFilePath))
                {
                    // The read share lets other readers keep the file open. The reader is closed
                    // before parsing, so the file is released even if LoadXml fails.
                    var fileContents = new StreamReader(new FileStream(serverConfigsFilePath, FileMode.Open, FileAccess.Read, FileShare.Read));

                    XmlDocument doc = new XmlDocument();
                    var content = fileContents.ReadToEnd();
                    fileContents.Close();
                    doc.LoadXml(content);
                    // Index 1 skips the first top-level node, so the document is expected to have
                    // one node, such as an XML declaration, before the root element.
                    foreach (XmlNode node in doc.ChildNodes[1])
                    {
                        if (node.Name.Equals("appSettings"))
                        {
                            foreach (XmlNode setting in node.ChildNodes)
                            {
                                // The XmlElement check skips comments and text nodes, which have
                                // no attributes.
                                if (setting is XmlElement &&
                                    setting.Attributes["key"].Value == "angularClientHost")
                                {
                                    return setting.Attributes["value"].Value.Replace("http://", "").Split(':')[0];
                                }
                            }
                        }
                    }
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

        private static void InsertDeviceKeyIntoConfigFile(ref string configFile, Guid deviceKey)
        {
            var key = AdbConstants.AdbDeviceKeyTag.Replace(AdbTemplates.DeviceKey, deviceKey.ToString());
            // The key tag goes in just before the first MapTag occurrence. If MapTag is absent,
            // IndexOf returns -1 and Insert throws ArgumentOutOfRangeException, so the template
            // must contain it.
            configFile = configFile.Insert(configFile.IndexOf(AdbTemplates.MapTag), key);
        }

        private static void SetKeyCompressionTypeIntoConfigFile(ref string configFile, string encodingType)
        {
            // Replaces every occurrence of the placeholder, not only the first.
            configFile = configFile.Replace(AdbTemplates.KeyCompressionTypeStringValue, encodingType);
        }

        /// <summary>
        /// The Update config file method.
        /// </summary>
        /// <param name="ipadress">The ipadress.</param>
        /// <param name="serverIp">The ip of our server.</param>
        /// <param name="configFile">configFile.</param>
        /// <param name="deviceKey">The device key.</param>
        /// <returns>The process exit code.</returns>
        public static int UpdateDefaultSpacedeskConfiguration(string ipadress, string serverIp, string configFile, Guid deviceKey, string encodingType)
        {
            // A null, empty or whitespace server IP falls back to this machine's first IPv4
            // address.
            serverIp = string.IsNullOrWhiteSpace(serverIp) ? GetLocalIpAdress() : serverIp;
            configFile = configFile.Replace(AdbTemplates.FillIpHere, serverIp);

            lock (_lockAdbConfigFile)
            {
                // Guid.Empty means no device key, so the template's key section is left unchanged.
                if (deviceKey != Guid.Empty)
                {
                    InsertDeviceKeyIntoConfigFile(ref configFile, deviceKey);
                }
                SetKeyCompressionTypeIntoConfigFile(ref configFile, encodingType);

                // Writes the shared local copy that the push command reads. This is why the write,
                // root and push stay in one lock.
                File.WriteAllText(AdbConstants.AdbFileName + AdbConstants.ConfigFileName, configFile);

                string enableRootComand = AdbConstants.AdbRootCommand.Replace(AdbTemplates.IpAddress, ipadress);
                // Root access is requested before the push, and its exit code is ignored. Only the
                // push's exit code is returned.
                CLIHelper.ExecuteAdbCommand(enableRootComand);

                string updateConfigCommand = AdbConstants.PushSpacedeskConfigurationCommand.Replace(AdbTemplates.IpAddress, ipadress);

                int processExitCode = CLIHelper.ExecuteAdbCommand(updateConfigCommand);

                return processExitCode;
            }
        }

        /// <summary>
        /// The Update config file method.
        /// </summary>
        /// <param name="ipadress">The ipadress.</param>
        /// <param name="configFile">configFile.</param>
        /// <returns>The process exit code.</returns>
        public static int UpdateSpacedeskConfiguration(string ipadress, string configFile)
        {
            // Same write, root and push sequence as UpdateDefaultSpacedeskConfiguration, but the
            // content is pushed unchanged, with no placeholder, key or encoding substitution.
            lock (_lockAdbConfigFile)
            {
                File.WriteAllText(AdbConstants.AdbFileName + AdbConstants.ConfigFileName, configFile);

                string enableRootComand = AdbConstants.AdbRootCommand.Replace(AdbTemplates.IpAddress, ipadress);
                CLIHelper.ExecuteAdbCommand(enableRootComand);

                string updateConfigCommand = AdbConstants.PushSpacedeskConfigurationCommand.Replace(AdbTemplates.IpAddress, ipadress);

                int processExitCode = CLIHelper.ExecuteAdbCommand(updateConfigCommand);

                return processExitCode;
            }
        }

        /// <summary>
        /// The Get Spacedesk Configuration method.
        /// </summary>
        /// <param name="ipadress">The ipadress.</param>
        /// <returns>The spacedesk configuration.</returns>
        public static string GetSpacedeskConfiguration(string ipadress)
        {
            // Root is enabled before the pull and its result is ignored. The returned string is
            // whatever the pull command prints.
            string enableRootComand = AdbConstants.AdbRootCommand.Replace(AdbTemplates.IpAddress, ipadress);
            CLIHelper.ExecuteAdbCommand(enableRootComand);

            string updateConfigCommand = AdbConstants.PullSpacedeskConfigurationCommand.Replace(AdbTemplates.IpAddress, ipadress);

            return CLIHelper.GetOutput(updateConfigCommand);
        }

        /// <summary>
        /// The Get Spacedesk status method.
        /// </summary>
        /// <param name="ipadress">The ipadress.</param>
        /// <returns>The spacedesk status.</returns>
        public static string GetSpacedeskStatus(string ipadress)
        {
            string spacedeskStatusCommand = AdbConstants.GetSpacedeskStatus.Replace(AdbTemplates.IpAddress, ipadress);

            string result = CLIHelper.GetOutput(spacedeskStatusCommand);

            if (string.IsNullOrWhiteSpace(result))
            {
                return string.Empty;
            }

            // Only the first row containing the version marker is used. Split('=')[1] keeps the
            // text between the first and second '=', so a row like "marker=2.1" gives "2.1". A
            // matching row without '=' throws IndexOutOfRangeException, and no matching row gives
            // an empty string.
            var rows = result.Split(new char[] { '\n', '\r' })
                .Where(t => !string.IsNullOrWhiteSpace(t));

            var versionRow = rows.FirstOrDefault(t => t.Contains(AdbTemplates.VersionName));

            var version = versionRow?.Split('=')[1] ?? string.Empty;

            return version;
        }

        /// <summary>
        /// The Ping Device method.
        /// </summary>
        /// <param name="ipadress">The ipadress.</param>
        /// <returns>The is reaching status.</returns>
        public static bool PingDevice(string ipadress)
        {
            bool isReaching = false;

            // A PingException becomes false. Other exceptions, such as ArgumentNullException for a
            // null address, propagate.
            using (NesRegion.Ping ping = new NesRegion.Ping())
            {
                try
                {
                    NesRegion.PingReply reply = ping.Send(ipadress);

                    isReaching = reply.Status == NesRegion.IPStatus.Success;
                }
                catch (NesRegion.PingException)
                {
                    return false;
                }
            }

            return isReaching;
        }

        /// <summary>
        /// deviceKeys are the active device subkey names. A candidate is any subkey under the
        /// settings key that is not active and whose name lacks WallKeyPrefix. A candidate is
        /// deleted only when its client IP equals the IP of some active key, which removes stale
        /// entries left for an address a current device now uses. Does nothing for a null or empty
        /// list, or when the settings key cannot be opened.
        /// </summary>
        public static void AdbRemoveDeviceKeysDuplicates(List<string> deviceKeys)
        {
            if (deviceKeys != null && deviceKeys.Any())
            {
                RegistryKey registryKey = GetRegistryKey();
                // Opened writable because candidates are deleted beneath it.
                using (RegistryKey settingsKey = registryKey.OpenSubKey(AdbConstants.AdbBaseSettingsKey, true))
                {
                    List<string> notActiveDeviceKeys = settingsKey?.GetSubKeyNames().Where(subKeyName => !subKeyName.Contains(AdbConstants.WallKeyPrefix)).ToList();

                    var deviceKeysThatNeedsToBeDeleted = notActiveDeviceKeys?.Except(deviceKeys);

                    if (deviceKeysThatNeedsToBeDeleted != null && deviceKeysThatNeedsToBeDeleted.Count() > 0)
                    {
                        // ToList forces the lazy iterator to read the registry now, while
                        // settingsKey is still open inside the using block.
                        var activeMonitorsIPs = GetActiveMonitorsIPs(deviceKeys, settingsKey).ToList();
                        RemoveRedundantValuesFromRegistry(deviceKeysThatNeedsToBeDeleted.ToList(), activeMonitorsIPs, settingsKey);
                    }
                }
            }
        }

        private static void RemoveRedundantValuesFromRegistry(List<string> notActiveDeviceKeys, List<string> activeMonitorsIPs, RegistryKey settingsKey)
        {
            foreach (string notActiveDeviceKey in notActiveDeviceKeys)
            {
                ClearSpacedeskRegistry(settingsKey, notActiveDeviceKey, activeMonitorsIPs);
            }
        }

        private static void ClearSpacedeskRegistry(RegistryKey settingsKey, string notActiveDeviceKey, List<string> activeMonitorsIPs)
        {
            // OpenSubKey returns null for a missing key, and the lookup below then yields null, so
            // nothing is deleted.
            using (RegistryKey monitorKey = settingsKey?.OpenSubKey(notActiveDeviceKey, true))
            {
                string clientIp = GetIpAddressFromMonitorKey(monitorKey);
                if (clientIp != null && activeMonitorsIPs.Contains(clientIp))
                {
                    try
                    {
                        // Deletion failures are ignored, so one undeletable subkey does not stop
                        // the loop over the remaining candidates.
                        settingsKey?.DeleteSubKeyTree(notActiveDeviceKey);
                    }
                    catch { }
                }
            }
        }

        private static string GetIpAddressFromMonitorKey(RegistryKey registryKey)
        {
            // Null when the key is null or has no description value.
            var clientDescription = registryKey?.GetValue(AdbConstants.ClientDescription);
            return clientDescription?.ToString().Split().Last().Split(':')[0];
        }

        /// <summary>
        /// Lazy iterator. Null names, missing subkeys and subkeys without a description are skipped
        /// rather than reported.
        /// </summary>
        private static IEnumerable<string> GetActiveMonitorsIPs(List<string> activeMonitorsNames, RegistryKey registryKey)
        {
            foreach (var activeMonitorName in activeMonitorsNames)
            {
                if (activeMonitorName != null)
                {
                    using (RegistryKey monitorKey = registryKey?.OpenSubKey(activeMonitorName))
                    {
                        string clientIp = GetIpAddressFromMonitorKey(monitorKey);
                        if (clientIp != null)
                            yield return clientIp;
                    }
                }
            }
        }

        private static RegistryKey GetRegistryKey()
        {
            // Choosing the 64-bit view on a 64-bit OS lets a 32-bit process see the native HKLM
            // hive instead of the redirected WOW6432Node view.
            return Environment.Is64BitOperatingSystem
                ? RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)
                : RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
        }

        private static string GetApplicationPath()
        {
            return GetRootDirectoryPath(AppContext.BaseDirectory);
        }

        /// <summary>
        /// Moves up one parent directory at a time, comparing the end of the path
        /// case-insensitively with the fixed folder name. The result is the directory that
        /// ServerConfigsFilePath is formatted with.
        /// </summary>
        private static string GetRootDirectoryPath(string path)
        {
            while (!path.EndsWith("Monitors AnyWhere", StringComparison.OrdinalIgnoreCase))
            {
                path = Directory.GetParent(path)?.FullName;
            }

            return path;
        }
    }
}
