/*
 * Reads and writes the display-wall configuration kept under the local-machine registry, and turns
 * it into a preset of an extended group, walls and mirror groups. One static base key, chosen at
 * type load, is shared by every instance and static member, and each operation opens its own
 * subkeys from it. Reading a preset lists the monitor subkeys, joins them with connector-derived
 * indexes and sorts each monitor into a group by its stored wall index. Saving writes the extended
 * monitors first, then the mirror groups, then the walls, pausing between registry writes. Further
 * members read screen identities and video-wall identifiers, and set the enabled flag and delay
 * values that the service reads.
 */
using Zenlelin.Common.Domain.Models.WallsModels;
using log4net;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AldeLix.Walls.Constants;
using AldeLix.Walls.Models;
using AldeLix.Walls.WinApi.Structs;
using WindowsDisplayAPI;
using System.Threading;
using System.Text.RegularExpressions;
using AldeLix.Walls.Interfaces;
using AldeLix.Helpers;
using AldeLix.Walls.Helpers;

namespace AldeLix.Walls.Services.SpaceWallServices
{
    /// <summary>
    /// Every failure in the preset read and save paths is logged and rethrown wrapped in a plain
    /// Exception that carries the matching error message and keeps the original as the inner
    /// exception.
    /// </summary>
    public class SpaceWallRegistryService : ISpaceWallRegistryService, IRegistryService
    {
        /// <summary>
        /// One logger for the whole type, named after the declaring class.
        /// </summary>
        private static readonly ILog _logger;

        /// <summary>
        /// Shared local-machine root that all registry access in this class goes through; it is
        /// assigned once in the static constructor and never replaced.
        /// </summary>
        private static RegistryKey HKeyLocalMachine { get; set; }

        /// <summary>
        /// Runs once, before the first use of any member, and needs registry access: setting the
        /// enabled flag at the end writes to two keys and may restart the service.
        /// </summary>
        static SpaceWallRegistryService()
        {
            // GetCurrentMethod().DeclaringType yields this class, so log entries carry its name
            // without a string literal.
            _logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

            // Determine availability of 64-bit registry view
            if (Environment.Is64BitOperatingSystem)
            {
                // Opening the 64-bit view on a 64-bit OS means a 32-bit process reads and writes
                // the same keys as native 64-bit programs, with no redirection to the WOW6432Node
                // branch.
                HKeyLocalMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            }
            else
            {
                HKeyLocalMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            }
            // Goes through the static property setter, so every load of this type writes the
            // enabled value (1) into both the settings key and the service key.
            IsVideoWallEnabled = true;
        }

        /// <summary>
        /// Returns the shared static key itself; disposing it would close the handle that every
        /// other member of this class uses.
        /// </summary>
        public RegistryKey GetHLocalRegisteryKey()
        {
            return HKeyLocalMachine;
        }

        /// <summary>
        /// Builds a preset from the current registry state. Monitors with no wall index go to the
        /// extended group. The rest are grouped by index: an index in the wall range joins a wall,
        /// an index in the mirror range joins a mirror group, and any other index is left out of
        /// the preset.
        /// </summary>
        public Preset GetPresetFromRegistry()
        {
            try
            {
                var monitors = GetMonitorsFromRegistry();

                var preset = new Preset();

                //Get monitors that not belong to walls
                var extendedMonitors = monitors.Where(monitor => monitor.WallIndex == null).ToList();
                preset.ExtendedGroup.Monitors.AddRange(extendedMonitors);

                //Get monitors that belong to walls
                foreach (var monitor in monitors)
                {
                    // A null WallIndex makes both range checks false, because lifted comparisons
                    // with null are false, so extended monitors fall through both branches.
                    var isMonitorBelongToWall = CheckIfMonitorBelongToWall(monitor);
                    var isMonitorBelongToMirrorGroup = CheckIfMonitorBelongToMirrorGroup(monitor);

                    // The wall check is tested first, so if the two ranges ever overlapped, a
                    // shared index would become a wall and never a mirror group.
                    if (isMonitorBelongToWall)
                    {
                        // At most one wall per index can exist, since a new one is added only when
                        // this lookup finds none, so SingleOrDefault cannot throw here.
                        var wallModel = preset.Walls.SingleOrDefault(wall => wall.WallIndex == monitor.WallIndex);
                        if (wallModel != null)
                        {
                            wallModel.Monitors.Add(monitor);
                        }
                        else
                        {
                            // The first monitor seen with a given index creates the wall; later
                            // monitors with the same index are appended in registry order.
                            var newWallModel = new Wall() { WallIndex = monitor.WallIndex.Value, Monitors = new List<WallMonitor> { monitor } };
                            preset.Walls.Add(newWallModel);
                        }
                    }
                    else
                    {
                        if (isMonitorBelongToMirrorGroup)
                        {
                            var mirrorModel = preset.MirrorGroups.SingleOrDefault(
                                wall => wall.WallIndex == monitor.WallIndex);
                            if (mirrorModel != null)
                            {
                                mirrorModel.Monitors.Add(monitor);
                            }
                            else
                            {
                                var newMirrorModel = new MirrorGroup() { WallIndex = monitor.WallIndex.Value, Monitors = new List<WallMonitor> { monitor } };
                                preset.MirrorGroups.Add(newMirrorModel);
                            }
                        }
                    }
                }

                return preset;
            }
            catch (Exception e)
            {
                _logger.Error(ErrorMessageConstants.GetPresetError, e);
                throw new Exception(ErrorMessageConstants.GetPresetError, e);
            }
        }

        /// <summary>
        /// Order matters: the extended group is saved before the mirror groups and walls, so
        /// monitors that belong to a group get that group's values written last.
        /// </summary>
        public void SavePreset(Preset preset)
        {
            _logger.Info(InfoMessageConstants.SavePresetStarted);
            try
            {
                SaveExtendedGroup(preset.ExtendedGroup.Monitors);
                SaveMonitorGroups(preset.MirrorGroups);
                SaveMonitorGroups(preset.Walls);
            }
            catch (Exception e)
            {
                _logger.Error(ErrorMessageConstants.SavePresetError, e);
                throw new Exception(ErrorMessageConstants.SavePresetError, e);
            }
            _logger.Info(InfoMessageConstants.SavePresetFinished);
        }

        /// <summary>
        /// True only when the settings key exists and its flag value holds the indicator integer; a
        /// missing key or value reads as false.
        /// </summary>
        public static bool IsDisplaySettingsSet
        {
            get
            {
                bool result;
                using (var subKey = HKeyLocalMachine.OpenSubKey(SpacedeskConstants.BaseSettingsKey))
                {
                    // The (int?) cast throws InvalidCastException if the stored value is not a
                    // DWORD, for example a string.
                    result = (int?)subKey?.GetValue(SpacedeskConstants.DisplaySettingsWasSet) == SpacedeskConstants.DisplaySettingsWasSetIndicator;
                }

                return result;
            }

            set
            {
                // Creates the settings key if it does not exist yet, then writes 1 for true and 0
                // for false, since Convert.ToInt32(bool) maps that way.
                var subKey = HKeyLocalMachine.OpenSubKey(SpacedeskConstants.BaseSettingsKey, true) ??
                             HKeyLocalMachine.CreateSubKey(SpacedeskConstants.BaseSettingsKey, true);
                subKey.SetValue(SpacedeskConstants.DisplaySettingsWasSet, Convert.ToInt32(value));
                subKey.Close();
            }
        }

        /// <summary>
        /// Writes -1 to the video-wall disconnect delay in the settings key and to the connection
        /// close delay in the service key, creating either key if it is missing.
        /// </summary>
        public static void SetConnectionCloseDelay()
        {
            _logger.Info(("triggered SetConnectionCloseDelay method"));

            var subKey = HKeyLocalMachine.OpenSubKey(SpacedeskConstants.BaseSettingsKey, true) ??
                         HKeyLocalMachine.CreateSubKey(SpacedeskConstants.BaseSettingsKey, true);
            subKey.SetValue(SpacedeskConstants.VideoWallDisconnectDelay, Convert.ToInt32(-1));
            subKey.Close();
            
            var key = HKeyLocalMachine.OpenSubKey(SpacedeskConstants.ServiceKey, true) ??
                      HKeyLocalMachine.CreateSubKey(SpacedeskConstants.ServiceKey, true);
            key.SetValue(SpacedeskConstants.ConnectionCloseDelay, Convert.ToInt32(-1));
            key.Close();
        }

        /// <summary>
        /// Same pattern as SetConnectionCloseDelay: writes -1 to the loss delay in the settings key
        /// and to the millisecond loss delay in the service key, creating keys as needed.
        /// </summary>
        public static void SetConnectionLossDelayMs()
        {
            _logger.Info(("triggered SetConnectionLossDelayMs method"));

            var subKey = HKeyLocalMachine.OpenSubKey(SpacedeskConstants.BaseSettingsKey, true) ??
                         HKeyLocalMachine.CreateSubKey(SpacedeskConstants.BaseSettingsKey, true);
            subKey.SetValue(SpacedeskConstants.ConnectionLossDelay, Convert.ToInt32(-1));
            subKey.Close();
            
            var key = HKeyLocalMachine.OpenSubKey(SpacedeskConstants.ServiceKey, true) ??
                      HKeyLocalMachine.CreateSubKey(SpacedeskConstants.ServiceKey, true);
            key.SetValue(SpacedeskConstants.ConnectionLossDelayMs, Convert.ToInt32(-1));
            key.Close();
        }

        /// <summary>
        /// Makes sure the connectors key exists, because GetMonitorsWithIndexes reads it on every
        /// preset read and screen lookup.
        /// </summary>
        public static void CreateMainSubKeys()
        {
            _logger.Info("triggered CreateMainSubKeys method");

            var subKey = HKeyLocalMachine.OpenSubKey(SpacedeskConstants.ConnectorsAdapter0Key);
            if (subKey == null)
            {
                HKeyLocalMachine.CreateSubKey(SpacedeskConstants.ConnectorsAdapter0Key);
            }
        }

        /// <summary>
        /// Saves monitors that belong to no group; a null or empty list writes nothing but still
        /// logs start and finish.
        /// </summary>
        public void SaveExtendedGroup(List<WallMonitor> extendedMonitors)
        {
            _logger.Info(InfoMessageConstants.SaveExtendedGroupStarted);
            try
            {
                if (extendedMonitors != null && extendedMonitors.Any())
                {
                    using (var settingsKey = HKeyLocalMachine.OpenSubKey(SpacedeskConstants.BaseSettingsKey, true))
                    {
                        ValidationHelper.ValidateDoesItemIsNotNull(settingsKey, string.Format(ErrorMessageConstants.OpeningRegistryKeyError, SpacedeskConstants.BaseSettingsKey), nameof(SaveExtendedGroup));

                        foreach (var monitor in extendedMonitors)
                        {
                            // Clearing these makes SaveMonitor skip rotation and origin, so any
                            // values already stored for them are left as they are. The caller's
                            // monitor objects are changed too. DeleteMonitorFromWall is the member
                            // that removes those values.
                            monitor.Angle = null;
                            monitor.LeftPosition = null;
                            monitor.TopPosition = null;

                            Task.Delay(10);
                            // Each monitor's subkey must already exist under the settings key;
                            // SaveMonitor opens it and does not create it.
                            SaveMonitor(monitor, settingsKey);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error(ErrorMessageConstants.SaveExtendedGroupError, e);
                throw new Exception(ErrorMessageConstants.SaveExtendedGroupError, e);
            }
            _logger.Info(InfoMessageConstants.SaveExtendedGroupFinished);
        }

        /// <summary>
        /// Saves mirror groups or walls: one wall key per group, then that group's monitors.
        /// Nothing is written unless at least one group holds at least one monitor; once that
        /// holds, a group with no monitors still gets its wall key written.
        /// </summary>
        public void SaveMonitorGroups(IEnumerable<AdjustedMonitorsGroup> monitorGroups)
        {
            _logger.Info(InfoMessageConstants.SaveMonitorGroupsStarted);

            try
            {
                var total = 0;
                foreach (var monitorsGroup in monitorGroups)
                {
                    total += monitorsGroup.Monitors.Count();
                }

                if (monitorGroups != null && monitorGroups.Any() && (total != 0))
                {
                    using (var settingsKey = HKeyLocalMachine.OpenSubKey(SpacedeskConstants.BaseSettingsKey, true))
                    {
                        ValidationHelper.ValidateDoesItemIsNotNull(settingsKey, string.Format(ErrorMessageConstants.OpeningRegistryKeyError, SpacedeskConstants.BaseSettingsKey), nameof(SaveMonitorGroups));

                        foreach (var monitorsGroup in monitorGroups)
                        {
                            // Pauses are fixed, so a save takes time in proportion to its size:
                            // two groups of four monitors spend 2×300 + 8×100 = 1400 ms sleeping.
                            Thread.Sleep(300);
                            SaveMonitorsGroup(monitorsGroup, settingsKey);

                            // Monitors are saved after their group's key, so each monitor's wall
                            // index is written once the wall's size is already stored.
                            foreach (var monitor in monitorsGroup.Monitors)
                            {
                                Thread.Sleep(100);
                                SaveMonitor(monitor, settingsKey);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error(ErrorMessageConstants.SaveMonitorGroupsError, e);
                throw new Exception(ErrorMessageConstants.SaveMonitorGroupsError, e);
            }
            _logger.Info(InfoMessageConstants.SaveMonitorGroupsFinished);
        }
        
        /// <summary>
        /// Lists video walls by scanning the settings subkeys whose names contain the wall name,
        /// then reading each wall's info subkey for its target identifier.
        /// </summary>
        public List<WallIdentifier> GetVideoWallIdentifiers()
        {
            var result = new List<WallIdentifier>();
            var indices = new List<int>();

            var regex = new Regex("\\d+");

            var settingsKey = HKeyLocalMachine.OpenSubKey(SpacedeskConstants.BaseSettingsKey, false);
            
            ValidationHelper.ValidateDoesItemIsNotNull(settingsKey, string.Format(ErrorMessageConstants.OpeningRegistryKeyError, SpacedeskConstants.BaseSettingsKey), nameof(GetVideoWallIdentifiers));
            var subKeys = settingsKey?.GetSubKeyNames();
            if (subKeys != null)
            {
                // Contains matches the wall name anywhere in the subkey name, not only as a
                // prefix.
                var walls = Array.FindAll(subKeys, wall => wall.Contains(SpacedeskConstants.WallName));

                foreach (var wall in walls)
                {
                    // Takes the first run of digits in the name, so a key named like the wall name
                    // followed by 12 gives index 12. A matching name with no digits makes
                    // int.Parse throw FormatException, which is not caught here.
                    var i = int.Parse(regex.Match(wall).Value);

                    // Indexes below the wall minimum are skipped; indexes in the mirror range
                    // below it are dropped this way.
                    if (i < ValueConstants.MinWallIndex)
                    {
                        continue;
                    }

                    indices.Add(i);
                }
            }

            _logger.Info($"wallNumbers count: {indices.Count}");

            foreach (var index in indices)
            {
                // Path.Combine joins the parts with backslashes on Windows, which is the separator
                // registry paths use.
                var keyPath = Path.Combine(SpacedeskConstants.BaseSettingsKey,
                    SpacedeskConstants.WallName + index, SpacedeskConstants.WallInfo);

                var infoKey = HKeyLocalMachine.OpenSubKey(keyPath, false);

                ValidationHelper.ValidateDoesItemIsNotNull(infoKey, string.Format(ErrorMessageConstants.OpeningRegistryKeyError, keyPath), nameof(GetVideoWallIdentifiers));
                var uid = infoKey?.GetValue(SpacedeskConstants.VideoPresentTargetKey)?.ToString();

                // A wall whose info key has no target value is left out, so the result can be
                // shorter than the logged wallNumbers count.
                if (uid != null)
                {
                    var identifier = new WallIdentifier()
                    {
                        UID = uid,
                        WallIndex = index
                    };

                    result.Add(identifier);
                }
            }

            _logger.Info($"wallIdentifiers count: {result.Count}");

            return result;
        }

        /// <summary>
        /// Matches each non-primary display to at most one monitor subkey and returns its connector
        /// index, client IP and display name. Returns null, not an empty list, when the settings
        /// key is missing.
        /// </summary>
        public List<IdentityScreenModel> GetScreensDetails()
        {
            var monitorIndexes = GetMonitorsWithIndexes();
            var spaceDScreens = new List<IdentityScreenModel>();
            // The GDI primary display is excluded, so only secondary displays are matched.
            var allScreens =  Display.GetDisplays().Where(d => !d.IsGDIPrimary).ToList();

            using (var settingsKey = HKeyLocalMachine.OpenSubKey(SpacedeskConstants.BaseSettingsKey))
            {
                if (settingsKey == null)
                {
                    return null;
                }

                foreach (var screen in allScreens)
                {
                    var displayName = screen.DisplayName;
                    // Pulls the UID token out of the device path, for example UID4352, and gives
                    // an empty string when the path has none.
                    var uId = Regex.Match(screen.DevicePath, @"(UID)\d+").ToString();
                    var unsortedMonitorsNames = settingsKey.GetSubKeyNames();
                    // The subkeys are re-read and re-sorted for every screen, because the sort has
                    // to run inside the settings key's using block.
                    var monitorsNames = SortMonitorNames(settingsKey, unsortedMonitorsNames);
                    foreach (var monitorsName in monitorsNames)
                    {
                        using (var monitorKey = settingsKey.OpenSubKey(monitorsName))
                        {
                            var clientDescription = monitorKey.GetValue(MonitorFieldNamesConstants.ClientDescription)
                                ?.ToString();
                            // Split() with no arguments splits on whitespace, so the last token of
                            // the client description is taken as the IP.
                            var clientIp = clientDescription?.Split()?.Last();
                            using (var volatileKey = monitorKey.OpenSubKey(SpacedeskConstants.VolatileSubKey, false))
                                if (volatileKey != null)
                                {
                                    var videoPresentTargetId = volatileKey
                                        .GetValue(MonitorFieldNamesConstants.VideoPresentTargetID)?.ToString();
                                    // Subkeys are tried in sorted order, so monitors with a
                                    // nonzero target id claim a screen before the catch-all "0"
                                    // entries.
                                    if (IsScreenValid(videoPresentTargetId, clientIp, spaceDScreens, displayName, uId))
                                    {
                                        try
                                        {
                                            // A monitor subkey missing from the connector map
                                            // makes the indexer throw KeyNotFoundException; the
                                            // catch below logs it and the screen stays unmatched
                                            // for that subkey.
                                            spaceDScreens.Add(new IdentityScreenModel()
                                            {
                                                Index = monitorIndexes[monitorsName],
                                                ClientIp = clientIp,
                                                DisplayName = displayName
                                            });
                                        }
                                        catch (Exception e)
                                        {
                                            _logger.Error(ErrorMessageConstants.GetMonitorsFromRegistryError, e);
                                        }
                                    }
                                }
                        }
                    }
                }
            }

            return spaceDScreens;
        }

        /// <summary>
        /// Orders monitor subkeys so those with a nonzero target id come first and those with "0"
        /// come last, each keeping its registry order. Subkeys with no volatile key or no target
        /// value are dropped. For example, A("0"), B("17"), C(none) becomes B, A.
        /// </summary>
        List<string> SortMonitorNames(RegistryKey settingsKey, IEnumerable<string> unsortedMonitorNames)
        {
            var idWithOffset = new List<string>();
            var idWithoutOffset = new List<string>();
            foreach (var monitorName in unsortedMonitorNames)
            {
                using (var monitorKey = settingsKey.OpenSubKey(monitorName))
                {
                    // OpenSubKey is called on monitorKey without a null check, so a subkey deleted
                    // between listing and opening makes this throw NullReferenceException.
                    using (var volatileKey = monitorKey.OpenSubKey(SpacedeskConstants.VolatileSubKey, false))
                    {
                        if (volatileKey == null) continue;
                        var videoPresentTargetId = volatileKey
                            .GetValue(MonitorFieldNamesConstants.VideoPresentTargetID)?.ToString();
                        if (videoPresentTargetId == null) continue;
                        if (videoPresentTargetId == "0")
                            idWithoutOffset.Add(monitorName);
                        else
                            idWithOffset.Add(monitorName);
                    }
                }
            }

            idWithOffset.AddRange(idWithoutOffset);
            return idWithOffset;
        }

        /// <summary>
        /// A screen matches when the target id exists, no earlier match has the same client IP or
        /// display name, and the UID equals "UID" plus the target id. Target "4352" matches
        /// UID4352. Target "0" matches any screen, which is why SortMonitorNames puts those entries
        /// last.
        /// </summary>
        private bool IsScreenValid(string videoPresentTargetId, string clientIp, List<IdentityScreenModel> spaceDScreens,
            string displayName, string uId)
        {
            return videoPresentTargetId != null &&
                   !spaceDScreens.Any(s => s.ClientIp == clientIp) &&
                   !spaceDScreens.Any(s => s.DisplayName == displayName) &&
                   (uId == ("UID" + videoPresentTargetId) || videoPresentTargetId == "0");
		}

        /// <summary>
        /// CreateSubKey opens the wall's key when it already exists, so saving the same wall again
        /// overwrites its width and height.
        /// </summary>
        private void SaveMonitorsGroup(AdjustedMonitorsGroup group, RegistryKey settingsKey)
        {
            using (var sub = settingsKey.CreateSubKey(WallFieldNamesConstants.WallName + group.WallIndex.ToString(), true))
            {
                sub.SetValue(WallFieldNamesConstants.Width, group.Width);
                sub.SetValue(WallFieldNamesConstants.Height, group.Height);
            }
        }

        /// <summary>
        /// Writes one monitor's settings into its existing subkey. Null sizes and image values fall
        /// back to defaults, while null rotation and origin are not written at all.
        /// </summary>
        private void SaveMonitor(WallMonitor monitor, RegistryKey settingsKey)
        {
            using (var monitorKey = settingsKey.OpenSubKey(monitor.ScreenName, true))
            {
                ValidationHelper.ValidateDoesItemIsNotNull(monitorKey, string.Format(ErrorMessageConstants.OpeningRegistryKeyError,
	                monitor.ScreenName), nameof(SaveMonitor));

                monitorKey?.SetValue(MonitorFieldNamesConstants.Width, monitor.Width ?? MonitorDefaultValuesConstants.MonitorWidth);
                monitorKey?.SetValue(MonitorFieldNamesConstants.Height, monitor.Height ?? MonitorDefaultValuesConstants.MonitorHeight);

                if (monitor.Angle != null)
                    monitorKey?.SetValue(MonitorFieldNamesConstants.Rotation, monitor.Angle);
                if (monitor.LeftPosition != null)
                    monitorKey?.SetValue(MonitorFieldNamesConstants.OriginX, monitor.LeftPosition);
                if (monitor.TopPosition != null)
                    monitorKey?.SetValue(MonitorFieldNamesConstants.OriginY, monitor.TopPosition);

                monitorKey?.SetValue(MonitorFieldNamesConstants.Brightness, monitor.Brightness ?? MonitorDefaultValuesConstants.Brightness);
                monitorKey?.SetValue(MonitorFieldNamesConstants.Contrast, monitor.Contrast ?? MonitorDefaultValuesConstants.Contrast);
                monitorKey?.SetValue(MonitorFieldNamesConstants.CompressionSubSampling, monitor.CompressionSubSampling ?? MonitorDefaultValuesConstants.CompressionSubSampling);
                monitorKey?.SetValue(MonitorFieldNamesConstants.CompressionQuality, monitor.CompressionQuality ?? MonitorDefaultValuesConstants.CompressionQuality);

                if (monitor.WallIndex != null)
                {
                    // The wall index is written only when it differs from the stored value. A null
                    // WallIndex on the monitor leaves any stored index in place.
                    var ind = (int?)monitorKey?.GetValue(MonitorFieldNamesConstants.WallIndex);
                    if (ind != monitor.WallIndex)
                    {
                        monitorKey?.SetValue(MonitorFieldNamesConstants.WallIndex, monitor.WallIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Inclusive range check; a null WallIndex yields false.
        /// </summary>
        private bool CheckIfMonitorBelongToMirrorGroup(WallMonitor wallMonitor)
        {
            var result = wallMonitor.WallIndex >= ValueConstants.MinMirrorIndex &&
                    wallMonitor.WallIndex <= ValueConstants.MaxMirrorIndex;
            return result;
        }

        /// <summary>
        /// Inclusive range check; a null WallIndex yields false.
        /// </summary>
        private bool CheckIfMonitorBelongToWall(WallMonitor wallMonitor)
        {
            var result = wallMonitor.WallIndex >= ValueConstants.MinWallIndex
                    && wallMonitor.WallIndex <= ValueConstants.MaxWallIndex;
            return result;
        }

        /// <summary>
        /// Reads every settings subkey whose name does not contain the wall name as one monitor,
        /// with its connection state, wall index and image settings.
        /// </summary>
        private List<WallMonitor> GetMonitorsFromRegistry()
        {
            _logger.Info(InfoMessageConstants.GetMonitorsFromRegistryStarted);
            try
            {
                var indexPerKeyDictionary = GetMonitorsWithIndexes();

                var wallMonitors = new List<WallMonitor>();

                using (var settingsKey = HKeyLocalMachine.OpenSubKey(SpacedeskConstants.BaseSettingsKey))
                {
                    ValidationHelper.ValidateDoesItemIsNotNull(settingsKey, string.Format(ErrorMessageConstants.OpeningRegistryKeyError, SpacedeskConstants.BaseSettingsKey), nameof(GetMonitorsFromRegistry));

                    var monitorsNames = settingsKey?.GetSubKeyNames().Where(subKeyName => !subKeyName.Contains(SpacedeskConstants.WallName)).ToList();

                    ValidationHelper.ValidateCollectionFromRegistryIsNullOrEmpty(monitorsNames, nameof(monitorsNames), nameof(GetMonitorsFromRegistry));

                    foreach (var monitorName in monitorsNames)
                    {
                        using (var monitorsNameKey = settingsKey?.OpenSubKey(monitorName))
                        using (var volatileKey = monitorsNameKey?.OpenSubKey(SpacedeskConstants.VolatileSubKey))
                        {
                            // Convert.ToInt32(null) gives 0, so a monitor with no volatile key or
                            // no connected value counts as inactive unless the indicator is 0.
                            var isActive = Convert.ToInt32(volatileKey?.GetValue(MonitorFieldNamesConstants.ClientConnected))
                                           == SpacedeskConstants.MonitorConnectedIndicator;
                            // The (int?) casts need DWORD values; a value of another kind throws
                            // InvalidCastException, which is caught and rethrown wrapped.
                            var wallIndex = (int?)monitorsNameKey?.GetValue(MonitorFieldNamesConstants.WallIndex);
                            var brightness = (int?)monitorsNameKey?.GetValue(MonitorFieldNamesConstants.Brightness);
                            var contrast = (int?)monitorsNameKey?.GetValue(MonitorFieldNamesConstants.Contrast);
                            var compressionSubSampling = (int?)monitorsNameKey?.GetValue(MonitorFieldNamesConstants.CompressionSubSampling);
                            var compressionQuality = (int?)monitorsNameKey?.GetValue(MonitorFieldNamesConstants.CompressionQuality);
                            // Takes the last whitespace-separated token of the description as the
                            // IP; a missing description gives null.
                            var ipClientAddress = monitorsNameKey?.GetValue(MonitorFieldNamesConstants.ClientDescription)?.ToString().Split()
                                .LastOrDefault();

                            // Handler and screen name are both the subkey name. A monitor missing
                            // from the connector map gets index -1 and display text "-1".
                            wallMonitors.Add(new WallMonitor()
                            {
                                MonitorHandler = monitorName,
                                ClientIP = ipClientAddress,
                                IsActive = isActive,
                                ScreenName = monitorName,
                                MonitorIndex = indexPerKeyDictionary.ContainsKey(monitorName)
                                    ? indexPerKeyDictionary[monitorName]
                                    : -1,
                                DisplayText = indexPerKeyDictionary.ContainsKey(monitorName)
                                    ? indexPerKeyDictionary[monitorName].ToString()
                                    : "-1",
                                WallIndex = wallIndex,
                                Brightness = brightness,
                                Contrast = contrast,
                                CompressionSubSampling = compressionSubSampling,
                                CompressionQuality = compressionQuality
                            });
                        }
                    }
                }
                _logger.Info(InfoMessageConstants.GetMonitorsFromRegistryFinished);

                return wallMonitors;
            }
            catch (Exception e)
            {
                _logger.Error(ErrorMessageConstants.GetMonitorsFromRegistryError, e);
                throw new Exception(ErrorMessageConstants.GetMonitorsFromRegistryError, e);
            }
        }

        /// <summary>
        /// Removes the placement values (origin, rotation and wall index) from one monitor subkey,
        /// which returns it to the extended group on the next preset read. Values that are absent
        /// are skipped, because DeleteValue throws for a missing name.
        /// </summary>
        public void DeleteMonitorFromWall(string monitorName)
        {

            using (var settingsKey = HKeyLocalMachine.OpenSubKey(SpacedeskConstants.BaseSettingsKey + "\\" + monitorName, true))
            {
                ValidationHelper.ValidateDoesItemIsNotNull(settingsKey, string.Format(ErrorMessageConstants.OpeningRegistryKeyError, monitorName), nameof(DeleteMonitorFromWall));

                if (settingsKey?.GetValue(MonitorFieldNamesConstants.OriginX) != null)
                {
                    settingsKey.DeleteValue(MonitorFieldNamesConstants.OriginX);
                }
                if (settingsKey?.GetValue(MonitorFieldNamesConstants.OriginY) != null)
                {
                    settingsKey.DeleteValue(MonitorFieldNamesConstants.OriginY);
                }
                if (settingsKey?.GetValue(MonitorFieldNamesConstants.Rotation) != null)
                {
                    settingsKey.DeleteValue(MonitorFieldNamesConstants.Rotation);
                }
                if (settingsKey?.GetValue(MonitorFieldNamesConstants.WallIndex) != null)
                {
                    settingsKey.DeleteValue(MonitorFieldNamesConstants.WallIndex);
                    // The extra second of waiting happens only when a wall index was actually
                    // removed; the 10 ms pause below always runs.
                    Thread.Sleep(1000);
                }
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Maps each monitor subkey name to a display index taken from the connector value names.
        /// The value's data is the monitor key name, and the connector number counts down from 16.
        /// For example, Connector3_ClientDeviceID gives index 13.
        /// </summary>
        private IDictionary<string, int> GetMonitorsWithIndexes()
        {
            IDictionary<string, int> indexPerKeyDictionary = new Dictionary<string, int>();
            IEnumerable<string> clientDeviceIds;
            using (var settingsKey = HKeyLocalMachine.OpenSubKey(SpacedeskConstants.ConnectorsAdapter0Key))
            {
                ValidationHelper.ValidateDoesItemIsNotNull(settingsKey, string.Format(ErrorMessageConstants.OpeningRegistryKeyError, SpacedeskConstants.ConnectorsAdapter0Key), nameof(GetMonitorsWithIndexes));

                clientDeviceIds = settingsKey?.GetValueNames().Where(vn => vn.Contains("ClientDeviceID"));

                ValidationHelper.ValidateCollectionFromRegistryIsNullOrEmpty(clientDeviceIds, nameof(clientDeviceIds), nameof(GetMonitorsWithIndexes));

                foreach (var clientDeviceId in clientDeviceIds)
                {
                    var monitorKey = settingsKey?.GetValue(clientDeviceId).ToString();
                    // The greedy group takes everything between Connector and _ClientDeviceID;
                    // text there that is not an integer makes int.Parse throw.
                    var match = Regex.Match(clientDeviceId, "Connector(.*)_ClientDeviceID");
                    var index = 16 - int.Parse(match.Groups[1].Value);
                    // Add throws ArgumentException if two connectors hold the same monitor key
                    // name.
                    indexPerKeyDictionary.Add(monitorKey, index);
                }
            }
            return indexPerKeyDictionary;
        }

        /// <summary>
        /// The getter reports whether the settings key holds the enabled indicator; the setter
        /// writes 1 or 0 to both the settings key and the service key.
        /// </summary>
        public static bool IsVideoWallEnabled
        {
            get
            {
                using (var settingsKey = HKeyLocalMachine.OpenSubKey(SpacedeskConstants.BaseSettingsKey, false))
                {
                    ValidationHelper.ValidateDoesItemIsNotNull<RegistryKey>(settingsKey,
                        string.Format(ErrorMessageConstants.OpeningRegistryKeyError,
                            SpacedeskConstants.BaseSettingsKey), nameof(IsVideoWallEnabled));

                    var result = (int?)settingsKey?.GetValue(SpacedeskConstants.VideoWallEnabled)
                                 == SpacedeskConstants.VideoWallEnabledIndicator;
                    return result;
                }
            }
            set
            {
                var settingsKey = HKeyLocalMachine.OpenSubKey(SpacedeskConstants.BaseSettingsKey, true);
                if (settingsKey == null)
                {
                    settingsKey = HKeyLocalMachine.CreateSubKey(SpacedeskConstants.BaseSettingsKey, true);
                    // The restart happens right after a missing key is created and before the
                    // value is written, so the service starts while that key has no value yet.
                    WindowsServiceHelper.RestartService(ValueConstants.SpacedeskServiceName);
                }
                settingsKey.SetValue(SpacedeskConstants.VideoWallEnabled, Convert.ToInt32(value));
                settingsKey.Close();

                var serviceKey = HKeyLocalMachine.OpenSubKey(SpacedeskConstants.ServiceKey, true);
                if (serviceKey == null)
                {
                    serviceKey = HKeyLocalMachine.CreateSubKey(SpacedeskConstants.ServiceKey, true);
                    WindowsServiceHelper.RestartService(ValueConstants.SpacedeskServiceName);
                }
                
                serviceKey.SetValue(SpacedeskConstants.VideoWallEnabled, Convert.ToInt32(value));
                serviceKey.Close();
            }
        }

        /// <summary>
        /// Opens the service key with write access only to test that it exists; the key is disposed
        /// straight away.
        /// </summary>
        public static bool IsSpacedeskRegistryKeyExist()
        {
            using (var serviceKey = HKeyLocalMachine.OpenSubKey(SpacedeskConstants.ServiceKey, true))
            {
                return serviceKey != null;
            }
        }

        /// <summary>
        /// Writes any value to one monitor subkey. The registry kind follows the object's type, so
        /// an int is stored as a DWORD and a string as a string value. Failures are logged by
        /// message and rethrown unchanged, keeping their stack trace.
        /// </summary>
        public void SetDwordToMonitor(string monitorName, string valueName, object value)
        {
            try
            {
                using (var settingsKey =
                    HKeyLocalMachine.OpenSubKey(SpacedeskConstants.BaseSettingsKey + "\\" + monitorName, true))
                {
                    ValidationHelper.ValidateDoesItemIsNotNull(settingsKey, string.Format(ErrorMessageConstants.OpeningRegistryKeyError, monitorName), nameof(SetDwordToMonitor));

                    settingsKey?.SetValue(valueName, value);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message);
                throw;
            }
        }
    }
}
