/*
 * Reads and writes a monitor layout of video walls, mirror groups and extended screens, kept under
 * a base key in the local-machine registry, and converts it to and from a Preset model. The
 * constructor must run first. It refuses to work when no screens are detected, opens or creates
 * the base, iDisplay and device map keys, opens the mDisplay and wDisplay keys, and loads Quality.
 * Loading builds walls from the numbered wall subkeys under wDisplay, then places each detected
 * screen in a group by the DWORD value stored under its name in the device map. Saving clears the
 * device map values and rewrites them as extended, mirror and wall codes, along with the wall and
 * per-screen geometry subkeys. The opened keys live in static properties, so all instances share
 * and replace the same handles.
 */
using Zenlelin.Common.Domain.Enums.Walls;
using Zenlelin.Common.Domain.Models.WallsModels;
using AldeLix.Helpers;
using AldeLix.Walls.Constants;
using AldeLix.Walls.Interfaces;
using AldeLix.Walls.WinApi.Implementations;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using static AldeLix.Walls.Constants.OsBaseConstants;
using Wall = Zenlelin.Common.Domain.Models.WallsModels.Wall;
using AldeLix.Walls.Helpers;
using LogManager = log4net.LogManager;

namespace AldeLix.Walls.Services.UsbWallServices
{
    /// <summary>
    /// Registry work goes through the static key properties below, and many methods dereference
    /// DeviceMap, IDisplay or OsBaseRegistryKey without null checks, so they assume the constructor
    /// has opened them.
    /// </summary>
    public class USBWallRegistryService : IUSBWallRegistryService, IRegistryService
    {
        private static readonly log4net.ILog _logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()?.DeclaringType);

        /// <summary>
        /// Writable handle to the base key, opened or created by CreateOsBaseRegistryKey; every key
        /// here except HKeyLocalMachine is a subkey of it.
        /// </summary>
        public static RegistryKey OsBaseRegistryKey { get; set; }

        /// <summary>
        /// Subkey of iDisplay whose values map screen names to extended, mirror or wall codes and
        /// whose subkeys hold per-screen wall geometry; GetMonitorsCountFromRegistry reassigns it.
        /// </summary>
        private static RegistryKey DeviceMap { get; set; }

        /// <summary>
        /// CreateRegistryKeys only opens it and never creates it, so it stays null until
        /// SaveMirrorMonitors creates the key; DeleteNotExistingMirrorGroupsFromRegistry does
        /// nothing while it is null.
        /// </summary>
        private static RegistryKey MDisplay { get; set; }

        /// <summary>
        /// Like MDisplay it may be null after construction; SaveWallMonitors creates it when some
        /// wall has monitors.
        /// </summary>
        private static RegistryKey WDisplay { get; set; }

        /// <summary>
        /// Non-null after construction because CreateRegistryKeys creates it when missing; holds
        /// the Quality value.
        /// </summary>
        private static RegistryKey IDisplay { get; set; }

        /// <summary>
        /// Root of the local-machine hive in the OS-native view; only SaveExtendedGroup uses it,
        /// opening the wDisplay path by its full name.
        /// </summary>
        private static RegistryKey HKeyLocalMachine { get; set; }

        /// <summary>
        /// Loaded from IDisplay at construction, with QualityDefaultValue when the value is absent,
        /// and overwritten by SavePreset.
        /// </summary>
        public int Quality { get; set; }

        /// <summary>
        /// The order matters: screens are checked before any key is touched, and
        /// SetQualityFromRegistry needs the IDisplay key that CreateRegistryKeys opens.
        /// </summary>
        public USBWallRegistryService()
        {
            ValidateScreenListIsNotEmpty();
            CreateRegistryKeys();
            SetQualityFromRegistry();
            
            // On a 64-bit OS the 64-bit view is requested so that a 32-bit process reads the same
            // keys as native tools, not the redirected WOW6432Node branch.
            if (Environment.Is64BitOperatingSystem)
            {
                HKeyLocalMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            }
            else
            {
                HKeyLocalMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            }
        }

        /// <summary>
        /// Walls must be added before monitors, because AddMonitorToWalls looks up a wall by
        /// GroupId and leaves out a screen whose wall is absent.
        /// </summary>
        public Preset GetPresetFromRegistry()
        {
            try
            {
                var preset = new Preset
                {
                    Quality = Quality,
                };

                AddWallsToPreset(preset);
                AddMonitorsToPreset(preset);

                return preset;
            }
            catch (Exception ex)
            {
                // Any failure is logged and rethrown wrapped, with the original exception as
                // InnerException.
                _logger.Error(ErrorMessageConstants.GetPresetError, ex);

                throw new Exception(ErrorMessageConstants.GetPresetError, ex);
            }
        }

        /// <summary>
        /// Clears every value and subkey of the device map and every value of mDisplay and
        /// wDisplay; among wDisplay subkeys, only those whose name contains "Wall" are removed.
        /// Keys that were never opened are skipped by the null-conditional calls. DeleteSubKey
        /// throws if a subkey has children of its own.
        /// </summary>
        public void DeleteAllDevicesAndWalls()
        {
            string[] deviceMapValueNames = DeviceMap?.GetValueNames();
            if (deviceMapValueNames != null)
            {
                foreach (string name in deviceMapValueNames)
                {
                    DeviceMap.DeleteValue(name);
                }
            }

            string[] deviceMapSubKeyNames = DeviceMap?.GetSubKeyNames();

            if (deviceMapSubKeyNames != null)
            {
                foreach (string name in deviceMapSubKeyNames)
                {
                    DeviceMap.DeleteSubKey(name);
                }
            }

            string[] mDisplayValueNames = MDisplay?.GetValueNames();
            if (mDisplayValueNames != null)
            {
                foreach (string name in mDisplayValueNames)
                {
                    MDisplay.DeleteValue(name);
                }
            }

            string[] wDisplayValueNames = WDisplay?.GetValueNames();
            if (wDisplayValueNames != null)
            {
                foreach (string name in wDisplayValueNames)
                {
                    WDisplay.DeleteValue(name);
                }
            }

            // Contains is case-sensitive, so a subkey spelled with lowercase "wall" is kept.
            var wDisplaySubKeyNames = WDisplay?.GetSubKeyNames()?.Where(t => t.Contains("Wall"));
            if (wDisplaySubKeyNames != null)
            {
                foreach (string name in wDisplaySubKeyNames)
                {
                    WDisplay.DeleteSubKey(name);
                }
            }
        }

        /// <summary>
        /// The list is only checked for being non-empty, and no monitor data is written. A
        /// non-empty list removes every wDisplay subkey whose name contains WallName, with its
        /// whole subtree; a null or empty list leaves the registry untouched.
        /// </summary>
        public void SaveExtendedGroup(List<WallMonitor> extendedMonitors)
        {
            _logger.Info(InfoMessageConstants.SaveExtendedGroupStarted);

            try
            {
                if (extendedMonitors != null && extendedMonitors.Any())
                {
                    // Opens the key by full path from HKeyLocalMachine rather than through the
                    // cached WDisplay, so it also sees a wDisplay key created after construction.
                    using (RegistryKey key = HKeyLocalMachine.OpenSubKey(OsBaseConstants.BaseRegistryKey + "\\" + OsBaseConstants.WDisplayKeyName, true))
                    {
                        if (key != null)
                        {
                            var oldWalls = key?.GetSubKeyNames()?.Where(wall => wall.Contains(OsBaseConstants.WallName))?.ToList();
                            foreach (string oldWall in oldWalls)
                            {
                                // The false argument keeps a subkey that has already vanished from
                                // raising an exception.
                                key.DeleteSubKeyTree(oldWall, false);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ErrorMessageConstants.SaveExtendedGroupError, ex);

                throw new Exception(ErrorMessageConstants.SaveExtendedGroupError, ex);
            }
        }

        /// <summary>
        /// Refreshes the screen list, then sets each monitor's DisplayText to the number of the
        /// screen whose name equals its ScreenName. With no match, FirstOrDefault yields a default
        /// pair, so the text becomes "0".
        /// </summary>
        public void SetDisplayTextForExtendedMonitors(IReadOnlyList<WallMonitor> wallMonitors)
        {
            USBWallScreensHelper.RetrieveScreens();
            var screens = USBWallScreensHelper.ScreensList;

            for (var index = 0; index < wallMonitors.Count; index++)
            {
                var wallMonitor = wallMonitors[index];
                var screen = screens.FirstOrDefault(x => x.Value == wallMonitors[index].ScreenName);
                wallMonitor.DisplayText = screen.Key.ToString();
            }
        }

        /// <summary>
        /// Order matters: all device map values are cleared first, then extended monitors get 0,
        /// mirror monitors their group code and wall monitors their wall code, so a screen listed
        /// in several groups keeps the last value written. Geometry subkeys are not cleared here;
        /// SaveWallMonitors prunes them.
        /// </summary>
        public void SavePreset(Preset preset)
        {
            Quality = (int)preset.Quality;

            // Passing an int to SetValue stores the value as a DWORD.
            IDisplay.SetValue(QualityKeyName, Quality);

            DeleteDeviceMapValues();

            SaveExtendedMonitors(preset.ExtendedGroup.Monitors);
            // All mirror groups are flattened into one list; each monitor keeps its own GroupId,
            // and that GroupId is what gets encoded.
            SaveMirrorMonitors(preset.MirrorGroups.SelectMany(group => group.Monitors).ToList());
            SaveWallMonitors(preset.Walls);
        }

        /// <summary>
        /// Copies the screen's device map value, as a decimal string, into IdMappingValue; a screen
        /// with no value keeps its current IdMappingValue.
        /// </summary>
        public void SetMonitorIdMappingValue(WallMonitor monitor)
        {
            object monitorIdMappingValue = DeviceMap.GetValue(monitor.ScreenName);
            if (monitorIdMappingValue != null)
            {
                string monitorId = Convert.ToInt64(monitorIdMappingValue).ToString();
                monitor.IdMappingValue = monitorId;
            }
        }

        /// <summary>
        /// Recursively deletes values but not subkeys, so the tree of keys remains and is only
        /// emptied. A subkey named LicenseKeysRegistryName is skipped together with everything
        /// below it. Subkey names are captured before any deletion starts.
        /// </summary>
        public void DeleteAllRegistrySubKeyValues(RegistryKey registryKey)
        {
            string[] keySubKeys = registryKey.GetSubKeyNames();
            string[] keyValues = registryKey.GetValueNames();
            foreach (string keyValue in keyValues)
            {
                registryKey.DeleteValue(keyValue);
            }

            foreach (string subKey in keySubKeys)
            {
                if (subKey != ValueConstants.LicenseKeysRegistryName)
                {
                    RegistryKey subKeyRegistry = registryKey.OpenSubKey(subKey, true);

                    if (subKeyRegistry != null)
                    {
                        DeleteAllRegistrySubKeyValues(subKeyRegistry);
                    }
                }
            }
        }

        /// <summary>
        /// Reopens iDisplay and the device map from the base key and counts the device map subkeys,
        /// which exist only for screens given geometry by SaveWallMonitors. If iDisplay is missing,
        /// the DeviceMap cached earlier is counted.
        /// </summary>
        public int GetMonitorsCountFromRegistry()
        {
            IDisplay = OsBaseRegistryKey.OpenSubKey(IDisplayKeyName, true);

            if (IDisplay != null)
            {
                DeviceMap = IDisplay.OpenSubKey(DeviceMapKeyName, true);
            }

            return DeviceMap.SubKeyCount;
        }

        /// <summary>
        /// Recovers a mirror group number from the formatted device map value. The
        /// StartCharLetter/EndCharLetter range is cut out, and the same cut is repeated while the
        /// character at the loop position is '0'. Convert.ToInt32 then parses what remains and
        /// throws if it is not a decimal number.
        /// </summary>
        private static int GetMirrorGroupNumber(string monitorTypeIdentifier)
        {
            monitorTypeIdentifier = monitorTypeIdentifier.Remove(StartCharLetter, EndCharLetter);
            int.TryParse(monitorTypeIdentifier, out int monitorTypeIdentifierNumber);

            // When the parsed number equals ZeroType, the text is reset to ZeroType's own digits
            // and the zero-cutting loop is skipped, so the loop cannot remove every character.
            if (monitorTypeIdentifierNumber == ZeroType)
            {
                monitorTypeIdentifier = ZeroType.ToString();
            }
            else
            {
                for (int i = 0; i < monitorTypeIdentifier.Length; i++)
                {
                    if (monitorTypeIdentifier[i] == '0')
                    {
                        monitorTypeIdentifier = monitorTypeIdentifier.Remove(StartCharLetter, EndCharLetter);
                        // Stepping back keeps i on the same position, so the character that moves
                        // into it is checked next.
                        i--;
                    }
                    else
                    {
                        break;
                    }
                }
            }

            int id = Convert.ToInt32(monitorTypeIdentifier);

            return id;
        }

        /// <summary>
        /// Decodes a wall code. The last hex digit is the wall's group and the two hex digits
        /// before it are the screen index; text ending in "0A0" gives group 0 and index 0x0A = 10.
        /// </summary>
        private void AddMonitorToWalls(Preset preset, string monitorTypeIdentifier, KeyValuePair<int, string> screen, string idMappingValue)
        {
            int groupId = Convert.ToInt32(monitorTypeIdentifier[monitorTypeIdentifier.Length - 1].ToString(), 16);
            int screenIndex = Convert.ToInt32(monitorTypeIdentifier.Substring(monitorTypeIdentifier.Length - 3, 2), 16);

            var wall = preset.Walls.FirstOrDefault(existingWall => existingWall.GroupId == groupId);
            if (wall == null)
            {
                // A code that names a wall GetWallsProperties did not load is logged, and the
                // screen is left out of the preset.
                _logger.WarnFormat("wDisplay group ({0}) not found for screen index {1}!", groupId, screenIndex);
                return;
            }
            // Column and row come from the row-major index: with 4 columns, index 10 is column 10
            // % 4 = 2 and row ceil(11 / 4) - 1 = 2. A wall with 0 columns leaves both null, and
            // CreateWallDisplayNames then falls back to the list position.
            int? column = wall.Columns != 0 ? screenIndex % wall.Columns : (int?)null;
            int? row = wall.Columns != 0 ? (int)Math.Ceiling((screenIndex + 1) / (double)wall.Columns) - 1 : (int?)null;
            // The label is "W-", then a letter from the group modulo MonitorsInGroupCount, then
            // the 1-based screen index; group 0 with index 10 gives "W-A11".
            var displayText = string.Format("W-{0}{1}", (char)(65 + (groupId % OsBaseConstants.MonitorsInGroupCount)), screenIndex + 1);
            var isRotated = monitorTypeIdentifier[RotationCharacterIndex] == RotationCharacter;

            var monitor = new WallMonitor
            {
                DisplayText = displayText,
                MonitorHandler = screen.Key.ToString(),
                ScreenName = screen.Value,
                FunctionType = FunctionType.wDisplay,
                IdMappingValue = idMappingValue,
                GroupId = groupId,
                IsRotated = isRotated,
                Column = column,
                Row = row,
                IsActive = true
            };

            // Geometry is read before the monitor is added, and reading it may mark the whole wall
            // as not aligned.
            SetWallMonitorPropertiesFromRegistry(monitor, wall);
            // Single throws if two walls share a GroupId; walls built by AddWallsToPreset have
            // distinct ids.
            preset.Walls.Single(existingWall => existingWall.GroupId == groupId).Monitors.Add(monitor);
        }

        /// <summary>
        /// Looks for a device map subkey named exactly after the screen. Each of the five geometry
        /// values is read through GetValueFromRegistryByKeyAndSubKeyName, which turns a missing
        /// value into 0, and is parsed as hex. Any successful parse marks the wall as not aligned,
        /// so a later save keeps that geometry instead of deleting it.
        /// </summary>
        private void SetWallMonitorPropertiesFromRegistry(WallMonitor monitor, Wall wallForTheMonitor)
        {
            string registryKeyName = DeviceMap.GetSubKeyNames().SingleOrDefault(key => key == monitor.ScreenName);
            if (registryKeyName != null)
            {
                var screenRegistryKey = DeviceMap.OpenSubKey(registryKeyName);
                ValidationHelper.ValidateDoesItemIsNotNull(screenRegistryKey, string.Format(ErrorMessageConstants.OpeningRegistryKeyError, registryKeyName), nameof(SetWallMonitorPropertiesFromRegistry));

                bool areWallPropertiesSet = false;

                if (int.TryParse(GetValueFromRegistryByKeyAndSubKeyName(screenRegistryKey, OsBaseConstants.Width), NumberStyles.HexNumber, CultureInfo.CurrentCulture, out int width))
                {
                    monitor.Width = width;
                    areWallPropertiesSet = true;
                }

                if (int.TryParse(GetValueFromRegistryByKeyAndSubKeyName(screenRegistryKey, OsBaseConstants.Height), NumberStyles.HexNumber, CultureInfo.CurrentCulture, out int height))
                {
                    monitor.Height = height;
                    areWallPropertiesSet = true;
                }

                if (int.TryParse(GetValueFromRegistryByKeyAndSubKeyName(screenRegistryKey, OsBaseConstants.Rotation), NumberStyles.HexNumber, CultureInfo.CurrentCulture, out int angle))
                {
                    monitor.Angle = angle;
                    areWallPropertiesSet = true;
                }

                if (int.TryParse(GetValueFromRegistryByKeyAndSubKeyName(screenRegistryKey, OsBaseConstants.OriginX), NumberStyles.HexNumber, CultureInfo.CurrentCulture, out int left))
                {
                    monitor.LeftPosition = left;
                    areWallPropertiesSet = true;
                }

                if (int.TryParse(GetValueFromRegistryByKeyAndSubKeyName(screenRegistryKey, OsBaseConstants.OriginY), NumberStyles.HexNumber, CultureInfo.CurrentCulture, out int top))
                {
                    monitor.TopPosition = top;
                    areWallPropertiesSet = true;
                }

                if (areWallPropertiesSet)
                {
                    wallForTheMonitor.IsAligned = false;
                }

                screenRegistryKey.Close();
            }
        }

        /// <summary>
        /// The display index is the target group's monitor count plus one, or 1 for a new group, so
        /// group 0 already holding two monitors gives "M-A3". ToDictionary throws if two mirror
        /// groups share a GroupId, and groups without a GroupId are ignored.
        /// </summary>
        private void AddMonitorToMirrorGroup(Preset preset, int groupId, KeyValuePair<int, string> screen, string idMappingValue)
        {
            var monitorIndexInGroups = preset.MirrorGroups.Where(mirrorGroup => mirrorGroup.GroupId.HasValue).ToDictionary(mirrorGroup => mirrorGroup.GroupId.Value, mirrorGroup => mirrorGroup.Monitors.Count);
            if (!monitorIndexInGroups.ContainsKey(groupId))
            {
                monitorIndexInGroups[groupId] = 1;
            }
            else
            {
                monitorIndexInGroups[groupId]++;
            }

            var displayText = string.Format("M-{0}{1}", (char)(65 + (groupId % OsBaseConstants.MonitorsInGroupCount)), monitorIndexInGroups[groupId]);

            var monitor = new WallMonitor
            {
                DisplayText = displayText,
                MonitorHandler = screen.Key.ToString(),
                ScreenName = screen.Value,
                FunctionType = FunctionType.mDisplay,
                IdMappingValue = idMappingValue,
                GroupId = groupId,
                IsActive = true
            };

            // A group is created on first use, so mirror groups appear in the order in which their
            // first screen is met.
            if (preset.MirrorGroups.All(mirrorGroup => mirrorGroup.GroupId != groupId))
            {
                preset.MirrorGroups.Add(new MirrorGroup
                {
                    GroupId = groupId,
                });
            }

            preset.MirrorGroups.Single(mirrorGroup => mirrorGroup.GroupId == groupId)
                .Monitors.Add(monitor);
        }

        /// <summary>
        /// Extended monitors use the screen number as both label and handler, and get no group or
        /// IdMappingValue.
        /// </summary>
        private void AddMonitorToExtendedGroup(Preset preset, string screenId, KeyValuePair<int, string> screen)
        {
            var monitor = new WallMonitor
            {
                DisplayText = screenId,
                MonitorHandler = screenId,
                ScreenName = screen.Value,
                FunctionType = FunctionType.iDisplay,
                IsActive = true
            };

            preset.ExtendedGroup.Monitors.Add(monitor);
        }

        /// <summary>
        /// Falls back to the screen name with TRAILING_ZEROS appended when the exact name has no
        /// device map value.
        /// </summary>
        private int GetDeviceIndex(string screenName, IList<string> deviceNames)
        {
            int deviceIndex = deviceNames.IndexOf(screenName);
            if (deviceIndex == NotExistingIndex)
            {
                deviceIndex = deviceNames.IndexOf(screenName + TRAILING_ZEROS);
            }

            return deviceIndex;
        }

        /// <summary>
        /// Each wall's GroupId is its position in the loaded list, which is matched against the
        /// last hex digit of wall codes. If a numbered wall subkey was missing, every later wall
        /// moves down one position. Every wall starts aligned; SetWallMonitorPropertiesFromRegistry
        /// clears that flag when a screen has stored geometry.
        /// </summary>
        private void AddWallsToPreset(Preset preset)
        {
            var wallsPropertiesList = GetWallsProperties();

            for (int i = 0; i < wallsPropertiesList.Count; i++)
            {
                var wallProperties = wallsPropertiesList.ElementAt(i);

                var wall = new Wall()
                {
                    BeselCorrectionHeight = wallProperties[BezelHeight],
                    BeselCorrectionWidth = wallProperties[BezelWidth],
                    ResolutionHeight = wallProperties[WallDisplayHeight],
                    ResolutionWidth = wallProperties[WallDisplayWidth],
                    Columns = wallProperties[WallDisplayCol],
                    Rows = wallProperties[WallDisplayRow],
                    GroupId = i,
                    IsAligned = true
                };

                preset.Walls.Add(wall);
            }
        }

        /// <summary>
        ///     Method to get the walls propertis from the wDisplay registry folder
        /// </summary>
        private static List<Dictionary<string, int>> GetWallsProperties()
        {
            var wallsPropertiesList = new List<Dictionary<string, int>>();

            // Stays 0 when wDisplay is absent or the count does not parse, and then the list
            // returned is empty.
            int wallsNumber = 0;

            if (WDisplay != null)
            {
                string wallNumberInDword = GetValueFromRegistryByKeyAndSubKeyName(WDisplay, OsBaseConstants.WallCountKeyName);
                int.TryParse(wallNumberInDword, NumberStyles.HexNumber, CultureInfo.CurrentCulture, out wallsNumber);
            }

            for (int wallIndex = 0; wallIndex < wallsNumber; wallIndex++)
            {
                // Names come from WallKeyName formatted with the index, the same pattern
                // SaveWallMonitors writes.
                string wallSubKeyPath = string.Format(OsBaseConstants.WallKeyName, wallIndex);
                RegistryKey wallSubKey = WDisplay?.OpenSubKey(wallSubKeyPath);

                if (wallSubKey != null)
                {
                    var wallObject = new Dictionary<string, int>();

                    foreach (string wallpropertyName in OsBaseConstants.WallPropertyNames)
                    {
                        string wallpropertyValueInDword = GetValueFromRegistryByKeyAndSubKeyName(wallSubKey, wallpropertyName);
                        // A missing or unparsable property is stored as 0, so each dictionary has
                        // an entry for every name in WallPropertyNames.
                        int.TryParse(wallpropertyValueInDword, NumberStyles.HexNumber, CultureInfo.CurrentCulture, out int propertyValue);
                        wallObject.Add(wallpropertyName, propertyValue);
                    }

                    wallsPropertiesList.Add(wallObject);
                }
                else
                {
                    _logger.WarnFormat("Subkey {0} not exist!", wallSubKeyPath);
                }
            }

            return wallsPropertiesList;
        }

        /// <summary>
        /// Convert.ToInt64 turns a missing (null) value into 0, so this never returns null; callers
        /// parse the result with NumberStyles.HexNumber.
        /// </summary>
        private static string GetValueFromRegistryByKeyAndSubKeyName(RegistryKey registryKey, string name)
        {
            var value = Convert.ToInt64(registryKey.GetValue(name));
            return value.ToString(OsBaseConstants.DwordToStringFormat);
        }

        /// <summary>
        /// The base key comes first because the others are its subkeys. iDisplay and the device map
        /// are created when absent, while mDisplay and wDisplay are only opened and may stay null.
        /// </summary>
        private void CreateRegistryKeys()
        {
            CreateOsBaseRegistryKey();

            IDisplay = OsBaseRegistryKey.OpenSubKey(OsBaseConstants.IDisplayKeyName, true);
            if (IDisplay == null)
            {
                IDisplay = OsBaseRegistryKey.CreateSubKey(OsBaseConstants.IDisplayKeyName);
            }

            DeviceMap = IDisplay.OpenSubKey(OsBaseConstants.DeviceMapKeyName, true);
            if (DeviceMap == null)
            {
                DeviceMap = IDisplay.CreateSubKey(OsBaseConstants.DeviceMapKeyName);
            }

            MDisplay = OpenOsBaseRegistrySubKey(OsBaseConstants.MDisplayKeyName);
            WDisplay = OpenOsBaseRegistrySubKey(OsBaseConstants.WDisplayKeyName);
        }

        /// <summary>
        /// RetrieveScreens refreshes the shared ScreensList; with no screens the constructor throws
        /// InvalidOperationException before any registry key is opened or created.
        /// </summary>
        private void ValidateScreenListIsNotEmpty()
        {
            USBWallScreensHelper.RetrieveScreens();

            var areThereDevices = USBWallScreensHelper.ScreensList.Any();
            if (!areThereDevices)
            {
                throw new InvalidOperationException(ErrorMessageConstants.NoActiveDevices);
            }
        }

        /// <summary>
        /// Picks the same registry view as the constructor and creates the base key when it is
        /// missing; CreateSubKey returns it writable.
        /// </summary>
        private void CreateOsBaseRegistryKey()
        {
            RegistryKey hklm;
            if (Environment.Is64BitOperatingSystem)
            {
                hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            }
            else
            {
                hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            }
            OsBaseRegistryKey = hklm.OpenSubKey(OsBaseConstants.BaseRegistryKey, true);
            if (OsBaseRegistryKey == null)
            {
                OsBaseRegistryKey = hklm.CreateSubKey(OsBaseConstants.BaseRegistryKey);
            }
        }

        /// <summary>
        ///     Method to open a subkey of the os base key
        /// </summary>
        /// <param name="subKeyName">Name of the subkey</param>
        private RegistryKey OpenOsBaseRegistrySubKey(string subKeyName)
        {
            return OsBaseRegistryKey.OpenSubKey(subKeyName, true);
        }

        /// <summary>
        /// Convert.ToInt32 throws if the stored value cannot be read as a number.
        /// </summary>
        private void SetQualityFromRegistry()
        {
            Quality = Convert.ToInt32(IDisplay.GetValue(QualityKeyName, QualityDefaultValue));
        }

        #region Save Wall Monitor

        /// <summary>
        /// When at least one wall has monitors, wDisplay is created or opened and the wall count is
        /// written, counting all walls including empty ones. Each wall then gets its numbered
        /// subkey, device map codes and per-screen geometry. Otherwise geometry subkeys are pruned,
        /// all wall subkeys are removed and the count is reset.
        /// </summary>
        private void SaveWallMonitors(IList<Wall> walls)
        {
            if ((walls != null) && walls.Any(wall => wall.Monitors.Any()))
            {
                WDisplay = OsBaseRegistryKey.CreateSubKey(WDisplayKeyName);

                ValidationHelper.ValidateDoesItemIsNotNull(WDisplay, string.Format(ErrorMessageConstants.OpeningRegistryKeyError, WDisplayKeyName), nameof(SaveWallMonitors));

                WDisplay.SetValue(WallCountKeyName, walls.Count, RegistryValueKind.DWord);

                List<List<KeyValuePair<string, uint>>> wallsDisplayNames = CreateWallDisplayNames(walls);

                for (int i = 0; i < wallsDisplayNames.Count; i++)
                {
                    string wallSubKeyName = string.Format(WallKeyName, i);

                    SetWallSubKeyValues(wallSubKeyName, walls[i]);
                    SetScreenNameValues(wallsDisplayNames[i]);
                    // The overload taking one Wall writes or deletes that wall's per-screen
                    // geometry.
                    SaveWallMonitors(walls[i]);
                }

                // Afterwards, device map subkeys of screens that are no longer in any wall are
                // removed.
                DeleteNotExistingMonitorsFromRegistry(walls);
            }
            else
            {
                DeleteNotExistingMonitorsFromRegistry(walls);
                DeleteNotExistingWallsFromRegistry(walls);
            }
        }

        /// <summary>
        /// Removes every wDisplay subkey whose lowercased name starts with WallKeyPrefix, so the
        /// prefix must be lowercase to match. The count written is the number of distinct GroupIds
        /// among walls with monitors; when called from SaveWallMonitors' else branch, that number
        /// is 0.
        /// </summary>
        private void DeleteNotExistingWallsFromRegistry(IEnumerable<Wall> walls)
        {
            RegistryKey wDisplay = OsBaseRegistryKey.OpenSubKey(WDisplayKeyName, true);

            if (wDisplay != null)
            {
                var wallSubKeys = wDisplay
                    .GetSubKeyNames()
                    .Where(keyName => keyName.ToLower().StartsWith(WallKeyPrefix));

                foreach (string key in wallSubKeys)
                {
                    wDisplay.DeleteSubKey(key);
                }

                int wallsWithMonitorCount = walls
                    .Where(wall => wall.Monitors.Any())
                    .GroupBy(wall => wall.GroupId)
                    .Count();

                wDisplay.SetValue(WallCountKeyName, wallsWithMonitorCount);
                wDisplay.Close();
            }
        }

        /// <summary>
        /// Prunes device map subkeys whose name matches no monitor ScreenName in any wall; with
        /// null walls every subkey goes. DeleteSubKey throws if a subkey has children.
        /// </summary>
        private void DeleteNotExistingMonitorsFromRegistry(IList<Wall> walls)
        {
            IEnumerable<string> screenNames;

            if (walls != null)
            {
                screenNames = DeviceMap.GetSubKeyNames().Where(keyName => walls.SelectMany(wall => wall.Monitors).All(monitor => monitor.ScreenName != keyName));
            }
            else
            {
                screenNames = DeviceMap.GetSubKeyNames();
            }

            foreach (string name in screenNames)
            {
                DeviceMap.DeleteSubKey(name);
            }
        }

        /// <summary>
        /// An aligned wall never creates a subkey and strips the five geometry values from existing
        /// ones. An unaligned wall creates the subkey when needed and writes all five values.
        /// </summary>
        private void SaveWallMonitors(Wall wall)
        {
            foreach (WallMonitor monitor in wall.Monitors)
            {
                RegistryKey monitorKey = DeviceMap.OpenSubKey(monitor.ScreenName, true);

                if (monitorKey == null && !wall.IsAligned)
                {
                    monitorKey = DeviceMap.CreateSubKey(monitor.ScreenName);
                }

                if (monitorKey != null)
                {
                    if (wall.IsAligned)
                    {
                        DeleteMonitorValues(monitorKey);
                    }
                    else
                    {
                        SetMonitorValues(monitorKey, monitor);
                    }

                    monitorKey.Close();
                }
            }
        }

        /// <summary>
        /// Uses the same value names that SetWallMonitorPropertiesFromRegistry reads back.
        /// </summary>
        private void SetMonitorValues(RegistryKey monitorKey, WallMonitor monitor)
        {
            monitorKey.SetValue(Width, monitor.Width, RegistryValueKind.DWord);
            monitorKey.SetValue(Height, monitor.Height, RegistryValueKind.DWord);
            monitorKey.SetValue(Rotation, monitor.Angle, RegistryValueKind.DWord);
            monitorKey.SetValue(OriginX, monitor.LeftPosition, RegistryValueKind.DWord);
            monitorKey.SetValue(OriginY, monitor.TopPosition, RegistryValueKind.DWord);
        }

        /// <summary>
        /// The false argument means a value that is already missing is not an error.
        /// </summary>
        private void DeleteMonitorValues(RegistryKey monitorKey)
        {
            monitorKey.DeleteValue(Width, false);
            monitorKey.DeleteValue(Height, false);
            monitorKey.DeleteValue(Rotation, false);
            monitorKey.DeleteValue(OriginX, false);
            monitorKey.DeleteValue(OriginY, false);
        }

        /// <summary>
        /// Writes nine DWORD properties; GetWallsProperties reads back only those listed in
        /// WallPropertyNames.
        /// </summary>
        private void SetWallSubKeyValues(string wallSubKeyName, Wall wall)
        {
            RegistryKey wallSubKey = WDisplay.OpenSubKey(wallSubKeyName, true);

            if (wallSubKey == null)
            {
                wallSubKey = WDisplay.CreateSubKey(wallSubKeyName, RegistryKeyPermissionCheck.ReadWriteSubTree);
            }

            ValidationHelper.ValidateDoesItemIsNotNull(wallSubKey, string.Format(ErrorMessageConstants.OpeningRegistryKeyError, wallSubKeyName), nameof(SetWallSubKeyValues));

            wallSubKey.SetValue(WallDisplayHeight, wall.ResolutionHeight, RegistryValueKind.DWord);
            wallSubKey.SetValue(WallDisplayWidth, wall.ResolutionWidth, RegistryValueKind.DWord);
            wallSubKey.SetValue(WallDisplayCol, wall.Columns, RegistryValueKind.DWord);
            wallSubKey.SetValue(WallDisplayRow, wall.Rows, RegistryValueKind.DWord);
            wallSubKey.SetValue(BezelWidth, wall.BeselCorrectionWidth, RegistryValueKind.DWord);
            wallSubKey.SetValue(BezelHeight, wall.BeselCorrectionHeight, RegistryValueKind.DWord);
            wallSubKey.SetValue(WallWidth, wall.Width, RegistryValueKind.DWord);
            wallSubKey.SetValue(WallAngle, wall.WallAngle, RegistryValueKind.DWord);
            wallSubKey.SetValue(WallHeight, wall.Height, RegistryValueKind.DWord);
        }

        /// <summary>
        /// Each code is cast from uint to int for the DWORD write. The 32 bits are kept, so a code
        /// with the top bit set reads back as a negative number.
        /// </summary>
        private void SetScreenNameValues(IEnumerable<KeyValuePair<string, uint>> screenNameValues)
        {
            foreach (var screenNameValue in screenNameValues)
            {
                DeviceMap.SetValue(screenNameValue.Key, (int)screenNameValue.Value, RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// Builds one code per monitor, grouped per wall. A code is the digits "8000", then "2" or
        /// "0" for rotation, then two hex digits of the screen index and one of the group. An
        /// unrotated monitor at column 2, row 2 of a 4-column wall in group 0 has index 10 and gets
        /// "800000A0".
        /// </summary>
        private static List<List<KeyValuePair<string, uint>>> CreateWallDisplayNames(IEnumerable<Wall> walls)
        {
            var wallsDisplayNames = new List<List<KeyValuePair<string, uint>>>();
            try
            {
                foreach (Wall wall in walls.Where(wall => wall.Monitors != null))
                {
                    var wallDisplayNames = new List<KeyValuePair<string, uint>>();

                    foreach (WallMonitor monitor in wall.Monitors)
                    {
                        // GroupId.Value throws for a monitor without a group. A group above 15
                        // needs two hex digits, which makes a nine-digit code, and
                        // Convert.ToUInt32 then overflows.
                        uint groupId = (uint)monitor.GroupId.Value; // The group nr.
                        // If either Column or Row is null, the monitor's position in the wall's
                        // monitor list is used instead.
                        uint screenIndex = (uint)(monitor.Column == null || monitor.Row == null
                            ? wall.Monitors.IndexOf(monitor)
                            : monitor.Column.Value + (monitor.Row.Value * wall.Columns));
                        // Only the first two characters are used, so an index above 255 loses its
                        // last hex digit.
                        string screenIndexInHexString = screenIndex.ToString("X2");
                        string wallDisplayName = string.Join(string.Empty,
                            "8",
                            "0",
                            "0",
                            "0",
                            monitor.IsRotated ? "2" : "0",
                            screenIndexInHexString[0].ToString(),
                            screenIndexInHexString[1].ToString(),
                            groupId.ToString("X1"));

                        wallDisplayNames.Add(new KeyValuePair<string, uint>(monitor.ScreenName, Convert.ToUInt32(wallDisplayName, 16)));
                    }

                    wallsDisplayNames.Add(wallDisplayNames);
                }
            }
            catch (Exception e)
            {
                // The exception is logged and rethrown unchanged, keeping its stack trace.
                _logger.Error(e.Message, e);
                throw;
            }

            return wallsDisplayNames;
        }

        /// <summary>
        /// Each monitor's device map value is BaseGroupId plus its GroupId, and mDisplay's
        /// ScreenCountKeyName holds the number of distinct GroupIds, with null counted as one
        /// group. With no mirror monitors, only that count value is removed.
        /// </summary>
        private void SaveMirrorMonitors(IList<WallMonitor> monitors)
        {
            if (monitors != null && monitors.Any())
            {
                MDisplay = OsBaseRegistryKey.CreateSubKey(OsBaseConstants.MDisplayKeyName);

                ValidationHelper.ValidateDoesItemIsNotNull(MDisplay, string.Format(ErrorMessageConstants.OpeningRegistryKeyError, OsBaseConstants.MDisplayKeyName), nameof(SaveMirrorMonitors));

                int groupCount = monitors.GroupBy(monitor => monitor.GroupId).Count();
                MDisplay.SetValue(ScreenCountKeyName, groupCount, RegistryValueKind.DWord);

                foreach (var monitor in monitors)
                {
                    if (monitor.GroupId != null)
                    {
                        uint monitorGroupIdFormat = GetMirrorGroupNumberFormat(monitor.GroupId.Value);
                        DeviceMap.SetValue(monitor.ScreenName, monitorGroupIdFormat, RegistryValueKind.DWord);
                    }
                    else
                    {
                        // A monitor without a group is logged and gets no device map value.
                        _logger.Error("Failed to retrieve group id of monitor " + monitor.ScreenName);
                    }
                }
            }
            else
            {
                DeleteNotExistingMirrorGroupsFromRegistry();
            }
        }

        /// <summary>
        /// Acts only when mDisplay was opened at construction or created by an earlier save; it
        /// reopens the key by name and deletes only the count value.
        /// </summary>
        private void DeleteNotExistingMirrorGroupsFromRegistry()
        {
            if (MDisplay != null)
            {
                RegistryKey mDisplay = OsBaseRegistryKey.OpenSubKey(OsBaseConstants.MDisplayKeyName, true);

                ValidationHelper.ValidateDoesItemIsNotNull(mDisplay, string.Format(ErrorMessageConstants.OpeningRegistryKeyError, OsBaseConstants.MDisplayKeyName), nameof(DeleteNotExistingMirrorGroupsFromRegistry));

                if (mDisplay.GetValue(ScreenCountKeyName) != null)
                {
                    mDisplay.DeleteValue(ScreenCountKeyName);
                }
                
                mDisplay.Close();
            }
        }

        private uint GetMirrorGroupNumberFormat(int groupId)
        {
            // Add the base Id to the group Id.
            return (uint)(BaseGroupId + groupId);
        }

        #endregion

        #region Save Preset

        /// <summary>
        /// Gives each extended screen a device map value of 0, so the screen has an entry again
        /// after DeleteDeviceMapValues cleared all values.
        /// </summary>
        private void SaveExtendedMonitors(IList<WallMonitor> monitors)
        {
            if (monitors != null && monitors.Any())
            {
                foreach (var monitor in monitors)
                {
                    DeviceMap.SetValue(monitor.ScreenName, 0, RegistryValueKind.DWord);
                }
            }
        }

        #endregion

        /// <summary>
        /// For each detected screen, its device map value is looked up by name, and a screen with
        /// no value goes to the extended group. The result of
        /// GetPositionsAndWindowsIdsByScreenNumber is used only to log whether the value's decimal
        /// text is one of its keys.
        /// </summary>
        private void AddMonitorsToPreset(Preset preset)
        {
            var screensWithPositions = Win32ApiHelper.GetPositionsAndWindowsIdsByScreenNumber();
            USBWallScreensHelper.RetrieveScreens();
            var screens = USBWallScreensHelper.ScreensList;
            var temp = DeviceMap.GetValueNames().ToList();

            foreach (KeyValuePair<int, string> screen in screens)
            {
                string screenNr = screen.Key.ToString();
                string screenName = screen.Value;

                int deviceIndex = GetDeviceIndex(screenName, temp);

                if (deviceIndex == NotExistingIndex)
                {
                    _logger.Info("errror for screen " + screenNr);
                    AddMonitorToExtendedGroup(preset, screenNr, screen);
                    continue;
                }

                // tmp is the decimal text of the stored value and becomes IdMappingValue; id is
                // the same 32 bits formatted with DwordToStringFormat, and it drives the group
                // decoding.
                var tmp = Convert.ToInt64(DeviceMap.GetValue(temp[deviceIndex])).ToString();
                if (screensWithPositions.ContainsKey(tmp))
                {
                    _logger.InfoFormat("Windows ID {0} is set for {1}.", screenNr, tmp);
                }
                else
                {
                    _logger.WarnFormat("Windows ID not found for {0}!", tmp);
                }

                string id = ((int)Convert.ToInt64(DeviceMap.GetValue(temp[deviceIndex]))).ToString(OsBaseConstants.DwordToStringFormat);

                AddMonitorToGroup(preset, id, screen, tmp);
            }
        }

        /// <summary>
        /// Codes shorter than MinWallOrMirrorGroupLength go to the extended group. Otherwise the
        /// first character selects mirror or wall, and a code matching neither is left out of the
        /// preset.
        /// </summary>
        private void AddMonitorToGroup(Preset preset, string monitorTypeIdentifier, KeyValuePair<int, string> screen, string idMappingValue)
        {
            if (monitorTypeIdentifier.Length < MinWallOrMirrorGroupLength)
            {
                AddMonitorToExtendedGroup(preset, screen.Key.ToString(), screen);
                return;
            }

            if (monitorTypeIdentifier[0] == MirrorTypeCharacter)
            {
                int groupId = GetMirrorGroupNumber(monitorTypeIdentifier);
                AddMonitorToMirrorGroup(preset, groupId, screen, idMappingValue);
            }

            if (monitorTypeIdentifier[0] == WallTypeCharacter)
            {
                AddMonitorToWalls(preset, monitorTypeIdentifier, screen, idMappingValue);
            }
        }

        /// <summary>
        /// Removes values only and leaves geometry subkeys; the names are copied to a list before
        /// anything is deleted.
        /// </summary>
        private void DeleteDeviceMapValues()
        {
            var deviceMapValues = DeviceMap.GetValueNames().ToList();

            foreach (string screen in deviceMapValues)
            {
                DeviceMap.DeleteValue(screen);
            }
        }
    }
}
