/*
 * Keeps the display layout in the registry and the last-preset file in step, and moves monitors
 * between wall, mirror and extended groups. GetCurrentPreset reconciles the two sources. If no
 * last-preset file exists, it first turns registry wall and mirror monitors into extended ones and
 * then seeds the file. ApplyPreset writes a changed preset to the registry, makes the system pick
 * it up through ApplyRegistryChanges, then relabels monitors before saving the file. Other methods
 * update monitor activity and labels, and SetAdjustedMonitorsAsExtended deletes the file so the
 * next GetCurrentPreset rebuilds it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using AldeLix.Walls.Helpers;
using AldeLix.Walls.Interfaces;
using AldeLix.Walls.WinApi.Implementations;
using Zenlelin.Common.Domain.Models.WallsModels;
using AldeLix.Walls.Constants;
using Zenlelin.Common.Domain.Enums.Walls;

namespace AldeLix.Walls.Services.UsbWallServices
{
    public class UsbWallPresetService : IUSBWallPresetService, IPresetService
    {
        private readonly IUSBWallRegistryService _registryService;
        private bool _applyPresetCheck = false;

        /// <summary>
        /// The registry service is used only through the narrower USB-wall interface, obtained with
        /// an `as` cast, and Init runs once per construction.
        /// </summary>
        public UsbWallPresetService(IRegistryService registryService)
        {
            _registryService = registryService as IUSBWallRegistryService;
            Init();
        }

        public Preset GetCurrentPreset()
        {
            // The file check happens before any registry read, so it decides which branch runs.
            var presetFileExists = PresetReaderWriter.LastPresetFileExists();

            var currentPreset = _registryService.GetPresetFromRegistry();
            Preset resultPreset;

            if (presetFileExists)
            {
                var lastAppliedPreset = PresetReaderWriter.ReadLastPreset();
                // Only DisplayText of the file's extended monitors is refreshed from the registry;
                // walls and mirror groups in the file are kept as they are.
                FixExtendedMonitorsIndexes(lastAppliedPreset.ExtendedGroup.Monitors, currentPreset.ExtendedGroup.Monitors);

                PresetReaderWriter.WriteLastPreset(lastAppliedPreset);
            }
            else
            {
                // If we need to remove Wall/Mirror adjusted monitors
                var needToSetMonitorsAsExtended =
                DoesPresetContainAdjustedMonitorsGroupWithMonitors(currentPreset);
                // Wall and mirror monitors found in the registry without a file are moved to the
                // extended group first, so the seeded file starts with no adjusted groups.
                if (needToSetMonitorsAsExtended)
                {
                    var monitorsToRemove = currentPreset.Walls.SelectMany(wall => wall.Monitors)
                        .Concat(
                            currentPreset.MirrorGroups.SelectMany(mirrorGroups => mirrorGroups.Monitors))
                        .ToList();

                    // Changing monitors from adjusted mode to extended
                    SetAllMonitorsExtended(monitorsToRemove);

                    // After setting monitors as extended, get new version of preset from registry
                    currentPreset = _registryService.GetPresetFromRegistry();
                }

                // The file must exist before SetPhantomMonitorsAsExtended, which reads it back.
                PresetReaderWriter.WriteLastPreset(currentPreset);
                SetPhantomMonitorsAsExtended();

                var count = _registryService.GetMonitorsCountFromRegistry();

                //If Count of monitors in files is not equals of actual monitors count-> then reapply preset
                if (currentPreset.ExtendedGroup.Monitors.Count != count)
                {
                    var preset = PresetReaderWriter.ReadLastPreset();
                    ApplyPreset(preset);
                }

                // The file now exists, so this call takes the first branch and fixes extended
                // indexes; its return value is discarded and the file is read again below.
                GetCurrentPreset();
            }

            resultPreset = PresetReaderWriter.ReadLastPreset();
            return resultPreset;
        }

        private void Init()
        {
            // CheckIfFirstTimeUsage is cleared even when the service restart fails, so the restart
            // is tried at most once while the flag stays false.
            if (OsBaseConstants.CheckIfFirstTimeUsage)
            {
                if (OsBaseHelper.CheckIsAppInstalled())
                {

                    try
                    {
                        /*
					   At first time after windows startup All but extended monitors are not visible till RetrieveScreens called
					   We need to restart ddmgr service to fix this problem 
					   */
                        WindowsServiceHelper.RestartService(@"ddmgr");
                    }
                    catch (Exception ex)
                    {
                        _logger.Error("Failed to Restart Ddmgr Service: ", ex);
                    }
                }

                OsBaseConstants.CheckIfFirstTimeUsage = false;
            }
        }

        /// <summary>
        /// Applying configurations to windows registry so apply changes to devices through system
        /// </summary>
        public void ApplyPreset(Preset preset)
        {
            // A preset not marked IsUpdated only replaces the file; the registry and devices are
            // left untouched.
            if (!preset.IsUpdated)
            {
                PresetReaderWriter.WriteLastPreset(preset);
                return;
            }
            _registryService.SavePreset(preset);
            Win32ApiHelper.ResetDisplayPositionsCache();

            _applyPresetCheck = !_applyPresetCheck;

            // Registry changes take effect only after the service or process is cycled, and
            // FinalizeApply must follow so the new labels end up in the file written last.
            ApplyRegistryChanges();
            FinalizeApply(preset);
            PresetReaderWriter.WriteLastPreset(preset);
        }

        /// <summary>
        /// Activate all changed configurations in registry
        /// </summary>
        public void ApplyRegistryChanges()
        {
            var appVersion = OsBaseHelper.GetAppVersion();
            // Version Second restarts the ddmgr service and version Third stops the wudfhost
            // process; any other version does nothing.
            switch (appVersion)
            {
                case OSBASEVersionType.Second:
                    WindowsServiceHelper.RestartService(ValueConstants.DdmgrServiceName);
                    break;
                case OSBASEVersionType.Third:
                    WindowsServiceHelper.StopProcess(ValueConstants.WudfhostServiceName);
                    break;
            }
        }

        /// <summary>
        /// Turn off display mirroring
        /// </summary>
        public async Task SetAdjustedMonitorsAsExtended()
        {
            // The file is deleted so the next GetCurrentPreset goes through its rebuild branch.
            PresetReaderWriter.DeleteLastPreset();
            _registryService.DeleteAllDevicesAndWalls();
            ApplyRegistryChanges();
        }

        public void UpdateActivityStatusOfMonitors()
        {
            var lastPreset = PresetReaderWriter.ReadLastPreset();
            // Without a last-preset file there is nothing to update.
            if (lastPreset == null)
            {
                return;
            }

            var regPreset = _registryService.GetPresetFromRegistry();

            // Extended monitors are replaced wholesale from the registry, while walls and mirror
            // groups keep their file layout and only get IsActive refreshed.
            lastPreset.ExtendedGroup.Monitors = regPreset.ExtendedGroup.Monitors;

            UpdateGroupsActivity(lastPreset.Walls, regPreset.Walls);
            UpdateGroupsActivity(lastPreset.MirrorGroups, regPreset.MirrorGroups);

            PresetReaderWriter.WriteLastPreset(lastPreset);
        }


        private void ResetDisplayTextForMonitorsInWalls(List<Wall> walls)
        {
            var wallsMonitors = walls.SelectMany(wall => wall.Monitors).ToList();
            foreach (var monitor in wallsMonitors)
            {
                // Labels are W-, a letter offset from AsciiCodeForA by wall index modulo
                // MonitorsInGroupCount, then handle plus one; with wall index 1 and handle 2 this
                // gives the character one past AsciiCodeForA followed by 3.
                var wallIndex = walls.FindIndex(wall => wall.GroupId == monitor.GroupId);
                // MonitorHandler is expected to convert to an integer, because Convert.ToInt32
                // throws otherwise.
                var monitorHandle = Convert.ToInt32(monitor.MonitorHandler);

                monitor.DisplayText = $@"W-{(char) (ValueConstants.AsciiCodeForA + (wallIndex %
                                                                                    OsBaseConstants
                                                                                        .MonitorsInGroupCount))}{
                        monitorHandle + 1
                    }";
            }
        }
        private void FinalizeApply(Preset preset)
        {
            // Waits two seconds after the registry change so the registry mapping is updated only
            // after the restart.
            Thread.Sleep(2000);
            RefreshMonitorsInExtendedGroup(preset.ExtendedGroup);
            ResetDisplayTextForMonitorsInMirrorGroups(preset.MirrorGroups);
            ResetDisplayTextForMonitorsInWalls(preset.Walls);
        }

        private void RefreshMonitorsInExtendedGroup(ExtendedGroup extendedGroup)
        {
            foreach (var monitor in extendedGroup.Monitors)
            {
                _registryService.SetMonitorIdMappingValue(monitor);
            }
        }
        private void ResetDisplayTextForMonitorsInMirrorGroups(IEnumerable<MirrorGroup> mirrorGroups)
        {
            var mirrorGroupMonitors = mirrorGroups.SelectMany(mirrorGroup => mirrorGroup.Monitors);
            // Holds the next running number for each mirror GroupId, starting at 1.
            var indexes = new Dictionary<int, int>();
            foreach (var monitor in mirrorGroupMonitors)
            {
                // Monitors without a GroupId keep their current DisplayText.
                if (!monitor.GroupId.HasValue)
                {
                    continue;
                }

                if (!indexes.ContainsKey(monitor.GroupId.Value))
                {
                    indexes[monitor.GroupId.Value] = 1;
                }

                // Two monitors in group 3 both get the letter offset by 3 modulo
                // MonitorsInGroupCount and are numbered 1 and 2 in enumeration order.
                monitor.DisplayText = $@"M-{(char) (ValueConstants.AsciiCodeForA +
                                                    (monitor.GroupId.Value % OsBaseConstants.MonitorsInGroupCount))}" +
                                      $@"{indexes[monitor.GroupId.Value]}";
                indexes[monitor.GroupId.Value]++;
            }
        }

        private bool DoesPresetContainAdjustedMonitorsGroupWithMonitors(Preset preset)
        {
            var result = DoesAdjustedMonitorsGroupContainMonitors(preset.MirrorGroups);
            // The `|=` evaluates both checks; the result is true if any mirror group or wall has
            // at least one monitor.
            result |= DoesAdjustedMonitorsGroupContainMonitors(preset.Walls);

            return result;
        }

        private bool DoesAdjustedMonitorsGroupContainMonitors(IEnumerable<AdjustedMonitorsGroup> groups)
        {
            return groups.Any(group => group.Monitors.Count > 0);
        }
        private void FixExtendedMonitorsIndexes(IEnumerable<WallMonitor> filePresetMonitors,
            IEnumerable<WallMonitor> registryPresetExtendedMonitors)
        {
            int loopCount = 0;
            // With no registry extended monitors the file monitors are left untouched.
            if (registryPresetExtendedMonitors == null || !registryPresetExtendedMonitors.Any())
            {
                return;
            }

            // DisplayText must parse as an integer or int.Parse throws; values below 1 mean
            // Windows has not numbered the screen yet, so screens are retrieved again, waiting 50
            // ms per try up to MaxLoopCountForRetrieveScreensProcess tries.
            while (registryPresetExtendedMonitors.Any(x => int.Parse(x.DisplayText) < 1) &&
                   loopCount < OsBaseConstants.MaxLoopCountForRetrieveScreensProcess)
            {
                USBWallScreensHelper.RetrieveScreens();
                loopCount++;
                Thread.Sleep(50);
                var preset = _registryService.GetPresetFromRegistry();
                if (preset?.ExtendedGroup?.Monitors != null)
                {
                    foreach (var extendedMonitor in registryPresetExtendedMonitors)
                    {
                        // Matching is by ScreenName, and the old text is kept when the re-read
                        // registry lacks that screen.
                        extendedMonitor.DisplayText = preset.ExtendedGroup.Monitors
                                .FirstOrDefault(x => x.ScreenName == extendedMonitor.ScreenName)
                                ?.DisplayText ?? extendedMonitor.DisplayText;
                    }
                }
            }

            // File monitors whose ScreenName is not in the registry list get a null DisplayText.
            foreach (var monitor in filePresetMonitors)
            {
                monitor.DisplayText = registryPresetExtendedMonitors?.FirstOrDefault(x =>
                        x.ScreenName == monitor.ScreenName)
                    ?.DisplayText;
            }
        }

        private void UpdateGroupsActivity(IEnumerable<AdjustedMonitorsGroup> groupsFromJson,
            IEnumerable<AdjustedMonitorsGroup> groupsFromRegistry)
        {
            foreach (var groupFromJson in groupsFromJson)
            {
                // SingleOrDefault throws if two registry groups share a GroupId; a group missing
                // from the registry marks all its file monitors inactive.
                var groupFromRegistry = groupsFromRegistry.SingleOrDefault(gr => gr.GroupId == groupFromJson.GroupId);
                if (groupFromRegistry != null)
                {
                    foreach (var monitorFromJson in groupFromJson.Monitors)
                    {
                        var monitorFromRegistry =
                            groupFromRegistry.Monitors.SingleOrDefault(mr =>
                                mr.ScreenName == monitorFromJson.ScreenName);
                        // A monitor missing from its registry group is treated as inactive.
                        monitorFromJson.IsActive = monitorFromRegistry?.IsActive ?? false;
                    }
                }
                else
                {
                    foreach (var monitor in groupFromJson.Monitors)
                    {
                        monitor.IsActive = false;
                    }
                }
            }
        }

        private void SetAllMonitorsExtended(List<WallMonitor> phantomMonitors)
        {
            foreach (var monitor in phantomMonitors)
            {
                // Clearing WallIndex mutates the caller's monitor objects before they are saved as
                // the extended group.
                monitor.WallIndex = null;
            }
            _registryService.SaveExtendedGroup(phantomMonitors);
        }

        /// <summary>
        /// Checks for active monitors which are not exist in preset (they are phantom) and add them to extended group
        /// </summary>
        private void SetPhantomMonitorsAsExtended()
        {
            var lastPreset = PresetReaderWriter.ReadLastPreset();
            var regPreset = _registryService.GetPresetFromRegistry();
            var registryMonitors = regPreset.Walls.SelectMany(wall => wall.Monitors)
                .Concat(regPreset.MirrorGroups.SelectMany(mirror => mirror.Monitors));

            var latsPresetAdjustedMonitors = lastPreset.Walls.SelectMany(wall => wall.Monitors)
                .Concat(lastPreset.MirrorGroups.SelectMany(mirror => mirror.Monitors));

            // A registry wall or mirror monitor whose MonitorHandler matches no adjusted monitor
            // in the file counts as phantom; if the file has no adjusted monitors, every registry
            // adjusted monitor qualifies.
            var phantomMonitors = registryMonitors
                .Where(registryMonitor => latsPresetAdjustedMonitors.All(lastPresetMonitor =>
                    registryMonitor.MonitorHandler != lastPresetMonitor.MonitorHandler)).ToList();

            if (phantomMonitors.Count > 0)
            {
                SetAllMonitorsExtended(phantomMonitors);
                // The file is refreshed afterwards so its extended group and IsActive flags
                // reflect the registry after the move.
                UpdateActivityStatusOfMonitors();
            }
        }

        #region VARIABLES

        /// <summary>
        /// A single static logger is shared by all instances and named after the declaring type.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion
    }
}
