using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zenlelin.Domain.Core.Constants.Desktop;

namespace AldeLix.Services.Singletones.SettingsService
{
    /// <summary>
    /// The agent's settings, read once from the configs.json that the installer writes beside the
    /// agent's other files. A missing or unreadable file gives the defaults, with no gateway.
    /// </summary>
    public class SettingsService
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static readonly Lazy<SettingsService> _instance = new Lazy<SettingsService>(() => new SettingsService());

        public static SettingsService Instance => _instance.Value;

        public static string ConfigFilePath => Path.Combine(
            Environment.GetFolderPath(DesktopConstants.ApplicationAllowedPath),
            DesktopConstants.BravavanFolderName,
            DesktopConstants.AppFilesFolder,
            DesktopConstants.ConfigsFileName);

        public Config Config { get; }

        private SettingsService()
        {
            Config = new Config();
            try
            {
                if (File.Exists(ConfigFilePath))
                {
                    JsonConvert.PopulateObject(File.ReadAllText(ConfigFilePath), Config);
                }
                else
                {
                    _logger.Warn($"{ConfigFilePath} is missing; no gateway is configured.");
                }
            }
            catch (Exception ex)
            {
                _logger.Error($"{ConfigFilePath} could not be read; no gateway is configured.", ex);
            }
        }

        /// <summary>
        /// Writes Config back to configs.json, keeping the keys the agent does not read.
        /// </summary>
        public void Save()
        {
            var settings = File.Exists(ConfigFilePath) ? JObject.Parse(File.ReadAllText(ConfigFilePath)) : new JObject();
            settings.Merge(JObject.FromObject(Config));
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, settings.ToString(Formatting.None));
        }

        /// <summary>
        /// Sends the machine's location name and snapshot interval to the server.
        /// </summary>
        public static async Task SendDataToServer(Config config)
        {
            await ServerInteractionProvider.ReportMachineTitleAsync(config.LocationName, config.SnapshotInterval);
        }
    }

    /// <summary>
    /// The keys of configs.json. The installer writes every value as text; "true", "44338" and
    /// the like are read into these types.
    /// </summary>
    public class Config
    {
        public string GatewayIp { get; set; }

        public int GatewayPort { get; set; }

        public bool UseHttpsConnection { get; set; }

        public string LocationName { get; set; }

        /// <summary>
        /// Seconds between two snapshots of the screens.
        /// </summary>
        public int SnapshotInterval { get; set; } = DesktopConstants.DefaultSnapshotInterval;

        public string SignalRPath { get; set; } = "/signalr";

        public string HubName { get; set; } = "GatewayHub";

        /// <summary>
        /// Seconds to wait before playing when the machine has just started.
        /// </summary>
        public int StartPlayingDelay { get; set; }

        public bool UseUserIdAsScreenId { get; set; }
    }
}
