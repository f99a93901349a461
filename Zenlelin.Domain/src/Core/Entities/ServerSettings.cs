/*
 * Reads and writes string settings in a settings.config file in the application's base directory
 * through System.Configuration. The constructor opens the file into a static Configuration shared
 * by every instance, so each new ServerSettings reloads it. The three properties forward to
 * GetSetting and SetSetting by key.
 */
using System;
using System.Configuration;
using System.IO;

namespace Zenlelin.Domain.Core.Entities
{
    public class ServerSettings
    {
        /// <summary>
        /// Static and reassigned by each constructor call, so all instances use the most recently
        /// opened configuration.
        /// </summary>
        private static Configuration config;
        private static readonly string
            configFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.config");

        public ServerSettings()
        {
            // Spelled out in full because this namespace declares its own ExeConfigurationFileMap
            // class, which would otherwise win name lookup.
            config = ConfigurationManager.OpenMappedExeConfiguration(new System.Configuration.ExeConfigurationFileMap { ExeConfigFilename = configFilePath }, ConfigurationUserLevel.None);
        }

        public string UpdateFileName
        {
            get => GetSetting<string>("UpdateFileName");
            set => SetSetting("UpdateFileName", value);
        }

        public string UpdateApkFileName
        {
            get => GetSetting<string>("UpdateApkFileName");
            set => SetSetting("UpdateApkFileName", value);
        }

        public string SpacedeskAPKVersion
        {
            get => GetSetting<string>("SpacedeskAPKVersion");
            set => SetSetting("SpacedeskAPKVersion", value);
        }

        private T GetSetting<T>(string key)
        {
            // A key missing from appSettings yields null through ?. and so falls back to
            // default(T).
            var value = config.AppSettings.Settings[key]?.Value;
            if (value != null)
            {
                // Convert.ChangeType turns the stored string into T; for string the value passes
                // through, and a value that cannot convert throws.
                return (T)Convert.ChangeType(value, typeof(T));
            }
            return default(T);
        }

        private void SetSetting<T>(string key, T value)
        {
            // The key must already exist in the file, because indexing an absent key gives null
            // and reading .Value then throws a NullReferenceException. A null value is stored as
            // an empty string.
            config.AppSettings.Settings[key].Value = value?.ToString() ?? string.Empty;
            // Writes the modified settings back to settings.config on every set.
            config.Save(ConfigurationSaveMode.Modified);
            
        }
    }
}
