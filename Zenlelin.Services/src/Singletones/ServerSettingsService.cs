/*
 * Keeps one process-wide ServerSettings object backed by a JSON file, and re-reads the file on
 * every Config access. The static constructor fixes the file path by walking up from the base
 * directory to a fixed ancestor folder name, then creates the single instance. When the file is
 * missing, is not valid JSON or holds null, settings are rebuilt from appSettings flags and
 * written back, so the file exists after the first access. An IOException during the read skips
 * that write-back.
 */
using System;
using System.Configuration;
using System.IO;
using Zenlelin.Services.Constants;
using Newtonsoft.Json;

namespace Zenlelin.Services.Singletones
{
    public class ServerSettingsService
    {
        private static readonly object padlock = new object();
        private static readonly string _root;
        private ServerSettings _config;

        static ServerSettingsService()
        {
            // The path is set once here and stays the same for the life of the process.
            _root = $"{GetApplicationPath()}\\Web.Server\\{ServerConstants.ServerConfigsFileName}";
            lock (padlock)
            {
                Instance = new ServerSettingsService();
            }
        }

        private static string GetApplicationPath()
        {
            var path = AppContext.BaseDirectory;
            return GetRootDirectoryPath(path);
        }

        private static string GetRootDirectoryPath(string path)
        {
            // Climbs one parent at a time until the path ends with the folder name, compared
            // case-insensitively; the base directory must lie beneath such a folder.
            while (!path.EndsWith("Monitors AnyWhere", StringComparison.OrdinalIgnoreCase))
            {
                path = Directory.GetParent(path)?.FullName;
            }
            return path;
        }

        public static ServerSettingsService Instance { get; }

        public ServerSettings Config
        {
            get
            {
                // Each read reloads the file under padlock, so changes made on disk show up on the
                // next access.
                lock (padlock)
                {
                    RefreshConfigFromFile();
                    return _config;
                }
            }
        }

        public static void ReWriteConfigAsync(ServerSettings config)
        {
            // Serializes the whole object with default Json.NET settings, overwrites the file and
            // makes the object the current config, without taking padlock.
            var jsonConfig = JsonConvert.SerializeObject(config);
            File.WriteAllText(_root, jsonConfig);
            Instance._config = config;
        }

        public static void RefreshConfigFromFile()
        {
            var readFailed = false;
            if (File.Exists(_root))
            {
                try
                {
                    // JSON content such as the literal null deserializes to null and also falls
                    // through to the rebuild below.
                    Instance._config = JsonConvert.DeserializeObject<ServerSettings>(File.ReadAllText(_root));
                }
                catch (IOException)
                {
                    // The previous in-memory object is kept, and the write-back below is skipped.
                    readFailed = true;
                }
                catch (Exception)
                {
                    // Any other failure, such as malformed JSON, discards the old object so it is
                    // rebuilt below.
                    Instance._config = null;
                }
            }
            if (Instance._config == null)
            {
                var settings = new ServerSettings();
                try
                {
                    // Each flag is true only when the appSettings value parses as true; missing or
                    // malformed values give false.
                    settings.IsHttps = bool.TryParse(ConfigurationManager.AppSettings["IsHttps"], out var isHttps) && isHttps;
                    settings.IsMTls = bool.TryParse(ConfigurationManager.AppSettings["IsMTls"], out var isMTls) && isMTls;
                    settings.IpChangerDisabled = bool.TryParse(ConfigurationManager.AppSettings["IpChangerDisabled"], out var ipChangerDisabled) && ipChangerDisabled;
                    Instance._config = settings;
                }
                catch (Exception)
                {
                    Instance._config = new ServerSettings();
                }
                // After an IOException the rebuilt settings stay in memory only, and the file is
                // left as it is for the next read.
                if (!readFailed)
                {
                    ReWriteConfigAsync(Instance._config);
                }
            }
        }
    }
}
