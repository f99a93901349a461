using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using log4net;
using log4net.Appender;
using Newtonsoft.Json;
using Zenlelin.Common.Domain.Enums;
using Zenlelin.Services.Helpers;
using AldeLix.DraroLio.HttpManagement;
using AldeLix.Helpers;
using AldeLix.Services.Auth;
using AldeLix.Services.ClientControl;
using AldeLix.Services.Singletones;

namespace AldeLix.DraroLio.SystemManagement
{
    /// <summary>
    /// The server's commands about the agent itself: connect it to a user, rename its location,
    /// update, relaunch it, send its logs and its data.
    /// </summary>
    public static class SystemManager
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// A user entered this machine's code on the web: the agent signs in with the key the
        /// server sends, takes the location name and joins the chosen device category.
        /// </summary>
        public static async Task ConnectDevice(string userName, string locationName, string privateKey, int? categoryId)
        {
            var result = await AuthenticationManager.Login(userName, privateKey, null, true);
            if (!result.Success)
            {
                _logger.Error($"ConnectDevice: sign in with the key failed: {result.Error}");
                return;
            }

            new TokenManager().RefreshToken(result.Token);

            if (!string.IsNullOrWhiteSpace(locationName))
            {
                Services.Singletones.SettingsService.SettingsService.Instance.Config.LocationName = locationName;
                Services.Singletones.SettingsService.SettingsService.Instance.Save();
            }

            if (categoryId.HasValue)
            {
                await ServerInteractionProvider.AssignDeviceToCategoryAsync(categoryId);
            }
        }

        /// <summary>
        /// Zips the folder of the agent's log file and sends it to the server.
        /// </summary>
        public static void DowloadLogs()
        {
            var logFile = LogManager.GetRepository().GetAppenders().OfType<FileAppender>().FirstOrDefault()?.File;
            if (logFile == null)
            {
                _logger.Warn("DownloadLogs: the agent writes no log file.");
                return;
            }

            var zipPath = Path.Combine(Path.GetTempPath(), $"AldeLix_logs_{PhysicalAddressHelper.GetLocalPhysicalAddress()}.zip");
            if (File.Exists(zipPath))
            {
                File.Delete(zipPath);
            }

            using (var zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            {
                foreach (var file in Directory.GetFiles(Path.GetDirectoryName(logFile)))
                {
                    // The open log file is read through a shared stream.
                    using (var source = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (var target = zip.CreateEntry(Path.GetFileName(file)).Open())
                    {
                        source.CopyTo(target);
                    }
                }
            }

            ServerInteractionProvider.SendFileToserver(zipPath);
        }

        /// <summary>
        /// The agent's own data as JSON, for when the local service gives none.
        /// </summary>
        public static string GetClientData()
        {
            var config = Services.Singletones.SettingsService.SettingsService.Instance.Config;
            return JsonConvert.SerializeObject(new
            {
                PhysicalAddress = PhysicalAddressHelper.GetLocalPhysicalAddress(),
                Version = ClientService.GetClientVersion(),
                config.LocationName,
                config.GatewayIp,
                config.GatewayPort,
                config.UseHttpsConnection,
                config.SnapshotInterval,
                config.StartPlayingDelay
            });
        }

        /// <summary>
        /// Starts a new agent and ends this one.
        /// </summary>
        public static void RelaunchAldeLix()
        {
            _logger.Info("Relaunching the agent");
            System.Diagnostics.Process.Start(Application.ExecutablePath);
            Environment.Exit(0);
        }

        /// <summary>
        /// Keeps the new location name in the agent's settings and reports it to the server as the
        /// machine's title.
        /// </summary>
        public static async Task RenameLocationAsync(string locationName)
        {
            Services.Singletones.SettingsService.SettingsService.Instance.Config.LocationName = locationName;
            Services.Singletones.SettingsService.SettingsService.Instance.Save();
            await Services.Singletones.SettingsService.SettingsService.SendDataToServer(Services.Singletones.SettingsService.SettingsService.Instance.Config);
        }

        /// <summary>
        /// Hands the server's trigger (1 playlist, 2 preset) to the snapshot timer, which sends
        /// snapshots faster for a short while.
        /// </summary>
        public static void SetTemporarySnapshotIntervalData(string data)
        {
            SnapshotIntervalFileHelper.WriteFile(data);
        }

        /// <summary>
        /// Downloads and runs the server's installer when its version differs from this agent's.
        /// </summary>
        public static async Task UpdateClientAsync(string serverVersion, ClientInstallerSources sourceType, string source)
        {
            var clientVersion = ClientService.GetClientVersion();
            if (string.Equals(serverVersion?.TrimStart('v', ' '), clientVersion?.TrimStart('v', ' '), StringComparison.OrdinalIgnoreCase))
            {
                _logger.Info($"UpdateClient: the agent already has version {clientVersion}.");
                return;
            }

            await HttpManager.DownloadClientInstallerAsync(source, sourceType);
        }
    }
}
