/*
 * Stores a list of presets and a single "last" preset as JSON files in a folder under the common
 * application data directory. SetPresetFilePath must be called before the other methods, because
 * they read the paths it sets. Only the last-preset operations are serialized on _readWriteLock.
 * Write failures are logged and rethrown with a fixed message, while reads return an empty list or
 * null when their file is missing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using log4net;
using Zenlelin.Common.Domain.Models.WallsModels;
using AldeLix.Walls.Constants;
using Newtonsoft.Json;

namespace AldeLix.Walls.Helpers
{
    public static class PresetReaderWriter
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static string _lastPresetFilePath;

        private static string _storedPresetsFilePath;

        /// <summary>
        /// Guards _lastPresetFilePath and the last-preset file; the stored-presets file is not
        /// accessed under it.
        /// </summary>
        private static object _readWriteLock = new object();

        private static string _profilesDirectoryPath;

        /// <summary>
        /// For example, "Profiles" gives
        /// &lt;CommonApplicationData&gt;\&lt;PublisherName&gt;\Profiles, with both file paths
        /// inside that folder.
        /// </summary>
        public static void SetPresetFilePath(string profilesFolderName)
        {
            _profilesDirectoryPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                ValueConstants.PublisherName, profilesFolderName);

            _storedPresetsFilePath = Path.Combine(_profilesDirectoryPath, ValueConstants.StoredPresetsFileName);

            lock (_readWriteLock)
            {
                _lastPresetFilePath = Path.Combine(_profilesDirectoryPath, ValueConstants.LastPresetFileName);
            }
        }

        public static void WritePresets(IEnumerable<Preset> presets)
        {
            // The folder is created on demand. A failure here happens outside the try block, so it
            // propagates without being wrapped.
            if (!Directory.Exists(_profilesDirectoryPath))
            {
                Directory.CreateDirectory(_profilesDirectoryPath);
            }

            // Overwrites the whole file with the serialized sequence, so the previous contents are
            // replaced and not merged.
            var json = JsonConvert.SerializeObject(presets);

            try
            {
                File.WriteAllText(_storedPresetsFilePath, json);
            }
            catch (Exception ex)
            {
                _logger.Error(ErrorMessageConstants.WritePresetsError, ex);
                // The original exception is kept as the inner exception under the fixed message.
                throw new Exception(ErrorMessageConstants.WritePresetsError, ex);
            }
        }

        /// <summary>
        /// When the file does not exist yet, this returns an empty list, so callers can enumerate
        /// the result without a null check.
        /// </summary>
        public static IEnumerable<Preset> ReadPresets()
        {
            var presets = new List<Preset>();

            if (File.Exists(_storedPresetsFilePath))
            {
                presets = JsonConvert.DeserializeObject<List<Preset>>(File.ReadAllText(_storedPresetsFilePath));
            }

            return presets;
        }

        /// <summary>
        /// Checks for the file and reads it under the same lock as WriteLastPreset and
        /// DeleteLastPreset, so it never sees a half-finished write or delete. Returns null when no
        /// last preset has been written.
        /// </summary>
        public static Preset ReadLastPreset()
        {
            lock (_readWriteLock)
            {
                Preset lastPreset = null;

                if (LastPresetFileExists())
                {
                    lastPreset = JsonConvert.DeserializeObject<Preset>(File.ReadAllText(_lastPresetFilePath));
                }

                return lastPreset;
            }
        }

        /// <summary>
        /// This method takes no lock itself. Its answer can change right after it returns unless
        /// the caller holds _readWriteLock, as the other last-preset methods do.
        /// </summary>
        public static bool LastPresetFileExists()
        {
            return File.Exists(_lastPresetFilePath);
        }

        public static void WriteLastPreset(Preset preset)
        {
            lock (_readWriteLock)
            {
                if (!Directory.Exists(_profilesDirectoryPath))
                {
                    Directory.CreateDirectory(_profilesDirectoryPath);
                }

                var json = JsonConvert.SerializeObject(preset);

                try
                {
                    File.WriteAllText(_lastPresetFilePath, json);
                }
                catch (Exception ex)
                {
                    _logger.Error(ErrorMessageConstants.WriteLastPresetError, ex);
                    throw new Exception(ErrorMessageConstants.WriteLastPresetError, ex);
                }
            }
        }

        /// <summary>
        /// Does nothing if the file is already gone, so it can be called repeatedly.
        /// </summary>
        public static void DeleteLastPreset()
        {
            lock (_readWriteLock)
            {
                if (!LastPresetFileExists())
                {
                    return;
                }

                File.Delete(_lastPresetFilePath);
            }
        }
    }
}
