/*
 * Keeps a preset of monitor walls, mirror groups and an extended group in step between the
 * registry, reached through the registry service, and a last-preset file handled by
 * PresetReaderWriter. GetCurrentPreset seeds the file from the registry when no file exists, first
 * moving any grouped monitors into the extended group, then moves registry monitors the file does
 * not know into the extended group and returns the file's contents. ApplyPreset writes an updated
 * preset to the registry and the file and sets a background image per wall.
 * SetAdjustedMonitorsAsExtended calibrates walls, moves every grouped monitor to the extended
 * group, deletes wall subkeys and rewrites the file from the registry.
 */
using log4net;
using AldeLix.Walls.Constants;
using AldeLix.Walls.Helpers;
using AldeLix.Walls.Interfaces;
using AldeLix.Walls.Managers;
using Zenlelin.Common.Domain.Models.WallsModels;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace AldeLix.Walls.Services.SpaceWallServices
{
    public class SpaceWallPresetService : ISpaceWallPresetService, IPresetService
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly ISpaceWallRegistryService _registryService;

        public SpaceWallPresetService(IRegistryService registryService)
        {
            // The injected service must also implement ISpaceWallRegistryService, because the `as`
            // cast leaves the field null otherwise and every method below dereferences it.
            _registryService = registryService as ISpaceWallRegistryService;
        }

        public Preset GetCurrentPreset()
        {
            // When no last-preset file exists, the registry becomes the source of the file.
            var doesFileExist = PresetReaderWriter.LastPresetFileExists();

            if (!doesFileExist)
            {
                var currentPreset = _registryService.GetPresetFromRegistry();

                // If any wall or mirror group holds monitors, they are all moved to the extended
                // group and the registry is read again, so the file records the state after that
                // move.
                var shouldSetAllMonitorsAsExtended = DoesPresetContainAdjustedMonitorsGroupWithMonitors(currentPreset);
                if (shouldSetAllMonitorsAsExtended)
                {
                    var monitorsToSetAsExtended = currentPreset.Walls.SelectMany(wall => wall.Monitors)
                        .Concat(currentPreset.MirrorGroups.SelectMany(mirrorGroup => mirrorGroup.Monitors)).ToList();

                    SetAllMonitorsExtended(monitorsToSetAsExtended);

                    currentPreset = _registryService.GetPresetFromRegistry();
                }

                PresetReaderWriter.WriteLastPreset(currentPreset);
            }

            // Runs on both paths, once the file is known to exist.
            SetPhantomMonitorsAsExtended();

            // Returns what the file holds, not the local preset, so file updates made by the
            // phantom-monitor step are included.
            return PresetReaderWriter.ReadLastPreset();
        }

        private void SetPhantomMonitorsAsExtended()
        {
            var presetFromFile = PresetReaderWriter.ReadLastPreset();
            var presetFromRegistry = _registryService.GetPresetFromRegistry();

            var registryPresetAdjustedMonitors = presetFromRegistry.Walls.SelectMany(wall => wall.Monitors)
                .Concat(presetFromRegistry.MirrorGroups.SelectMany(mirrorGroup => mirrorGroup.Monitors));

            var latsPresetAdjustedMonitors =  presetFromFile.Walls.SelectMany(wall => wall.Monitors)
                .Concat(presetFromFile.MirrorGroups.SelectMany(mirrorGroup => mirrorGroup.Monitors));

            // A phantom is a monitor in a registry wall or mirror group whose MonitorHandler
            // matches no monitor in the file's groups; with registry handlers A and B and file
            // handler A, only B is selected.
            var phantomMonitors = registryPresetAdjustedMonitors
                .Where(registryMonitor => latsPresetAdjustedMonitors.All(lastPresetMonitor => registryMonitor.MonitorHandler != lastPresetMonitor.MonitorHandler))
                .ToList();

            if (phantomMonitors.Count > 0)
            {
                SetAllMonitorsExtended(phantomMonitors);
                // After the registry changes, the file's extended group and activity flags are
                // refreshed from the registry.
                UpdateActivityStatusOfMonitors();
            }
        }

        /// <summary>
        /// Save given monitors as extended (without Adjusted Monitor Group). Remove given monitors from every other group and save extended group.
        /// </summary>
        /// <param name="phantomMonitors">Monitors to set as extended</param>
        private void SetAllMonitorsExtended(List<WallMonitor> phantomMonitors)
        {
            foreach (var phantomMonitor in phantomMonitors)
            {
                // WallIndex is cleared first, then the monitors are removed from their walls, and
                // only then saved as the extended group.
                phantomMonitor.WallIndex = null;
            }

            DeleteMonitorsFromWalls(phantomMonitors);

            _registryService.SaveExtendedGroup(phantomMonitors);
        }

        private bool DoesPresetContainAdjustedMonitorsGroupWithMonitors(Preset preset)
        {
            var mirrorGroupsContainMonitors = DoesAdjustedMonitorsGroupContainMonitors(preset.MirrorGroups);

            var wallsContainMonitors = DoesAdjustedMonitorsGroupContainMonitors(preset.Walls);

            // A preset qualifies when at least one mirror group or wall has one or more monitors.
            return mirrorGroupsContainMonitors || wallsContainMonitors;
        }

        private bool DoesAdjustedMonitorsGroupContainMonitors(IEnumerable<AdjustedMonitorsGroup> groups)
        {
            // An empty sequence of groups, or groups that all have zero monitors, gives false.
            return groups.Any(group => group.Monitors.Count > 0);
        }

        public void ApplyPreset(Preset preset)
        {
            // A preset that is not marked updated is only written to the file; the registry is
            // left unchanged.
            if (!preset.IsUpdated)
            {
                PresetReaderWriter.WriteLastPreset(preset);
                return;
            }

            // The order matters: display text is set, extended monitors are removed from walls,
            // and properties are adjusted before the registry save, so both the registry and the
            // file receive the adjusted preset.
            SetMonitorIndexesInExtendedGroup(preset);

            DeleteMonitorsFromWalls(preset.ExtendedGroup.Monitors);

            ChangePresetProperties(preset);

            _registryService.SavePreset(preset);

            PresetReaderWriter.WriteLastPreset(preset);

            foreach (var wall in preset.Walls)
            {
                // A wall with monitors passes its calibration flag and index; an empty wall passes
                // false and null.
                if (wall.Monitors.Count != 0)
                {
                    CalibrationHelper.SetBackgroundImage(wall.IsCalibrated, wall.WallIndex, false);
                }
                else
                {
                    CalibrationHelper.SetBackgroundImage(false, null, false);
                }
            }
        }

        /// <summary>
        /// If new Monitors which belonged to different Walls or Extended group previously appear in current Extended Monitors group in Preset we need to set their indexes accordingly
        /// </summary>
        /// <param name="preset">Last configured preset</param>
        private void SetMonitorIndexesInExtendedGroup(Preset preset)
        {
            foreach (var monitor in preset.ExtendedGroup.Monitors)
            {
                // Display text becomes the index as a string, so a monitor with MonitorIndex 2
                // shows "2".
                monitor.DisplayText = monitor.MonitorIndex.ToString();
            }
        }

        /// <summary>
        /// Delete Monitors from Walls
        /// </summary>
        /// <param name="monitors">Monitors to be deteleted</param>
        public void DeleteMonitorsFromWalls(IEnumerable<WallMonitor> monitors)
        {
            foreach (var monitor in monitors)
            {
                _registryService.DeleteMonitorFromWall(monitor.ScreenName);
            }
        }

        public static void ChangePresetProperties(Preset preset)
        {
            // Extended monitors lose any wall index they carried.
            preset.ExtendedGroup.Monitors.ForEach(m => m.WallIndex = null);

            foreach (var wall in preset.Walls)
            {
                // Only aligned walls copy their index and resolution onto each monitor; monitors
                // of unaligned walls keep their current values.
                if (wall.IsAligned)
                {
                    foreach (var monitor in wall.Monitors)
                    {
                        monitor.WallIndex = wall.WallIndex;
                        monitor.Width = wall.ResolutionWidth;
                        monitor.Height = wall.ResolutionHeight;
                    }
                }
            }

            foreach (var mirrorGroup in preset.MirrorGroups)
            {
                // Each mirror group's Width and Height are taken from its resolution fields.
                mirrorGroup.Width = mirrorGroup.ResolutionWidth;
                mirrorGroup.Height = mirrorGroup.ResolutionHeight;
            }
        }

        /// <summary>
        /// workaround only for Wall Service - WRS - Walls Registry Service
        /// </summary>
        public void UpdateActivityStatusOfMonitors()
        {
            var presetFromFile = PresetReaderWriter.ReadLastPreset();

            if (presetFromFile != null)
            {
                var presetFromRegistry = _registryService.GetPresetFromRegistry();

                // The extended group is replaced wholesale with the registry's list, while walls
                // and mirror groups keep the file's monitors and take only IsActive from the
                // registry.
                presetFromFile.ExtendedGroup.Monitors = presetFromRegistry.ExtendedGroup.Monitors;

                UpdateGroupsActivity(presetFromFile.Walls, presetFromRegistry, isWall: true);
                UpdateGroupsActivity(presetFromFile.MirrorGroups, presetFromRegistry, isWall: false);

                PresetReaderWriter.WriteLastPreset(presetFromFile);
            }
        }

        public async Task SetAdjustedMonitorsAsExtended()
        {
            var presetFromRegistry = _registryService.GetPresetFromRegistry();

            // Walls are calibrated one after another, and all of them finish before the file is
            // deleted.
            await CalibrateAllWallsAsync(presetFromRegistry.Walls);

            // With the file gone, GetCurrentPreset would rebuild it from the registry, but it is
            // rewritten at the end of this method anyway.
            PresetReaderWriter.DeleteLastPreset();

            var monitorsToSetAsExtended = presetFromRegistry.Walls.SelectMany(wall => wall.Monitors)
                .Concat(presetFromRegistry.MirrorGroups.SelectMany(mirrorGroup => mirrorGroup.Monitors)).ToList();

            SetAllMonitorsExtended(monitorsToSetAsExtended);

            // Wall subkeys are removed only after their monitors have been saved as extended.
            RemoveAllWallsFromRegistry();

            // The registry is read again so the file records the final state.
            presetFromRegistry = _registryService.GetPresetFromRegistry();

            PresetReaderWriter.WriteLastPreset(presetFromRegistry);
        }

        private async Task CalibrateAllWallsAsync(List<Wall> walls)
        {
            foreach (var wall in walls)
            {
                // Walls with a null or empty monitor list are skipped.
                if (wall.Monitors != null && wall.Monitors.Count > 0)
                {
                    await WallsSignalRInteractionManager.CalibrateWallAsync(wall);
                }
            }
        }

        private void UpdateGroupsActivity(IEnumerable<AdjustedMonitorsGroup> groups, Preset presetFromRegistry, bool isWall)
        {
            foreach (var group in groups)
            {
                AdjustedMonitorsGroup registryGroup = null;

                if (isWall)
                {
                    // Groups are matched on WallIndex; SingleOrDefault throws
                    // InvalidOperationException if two registry groups share one.
                    registryGroup = presetFromRegistry.Walls.SingleOrDefault(vw => vw.WallIndex == group.WallIndex);
                }
                else
                {
                    registryGroup = presetFromRegistry.MirrorGroups.SingleOrDefault(vw => vw.WallIndex == group.WallIndex);
                }

                if (registryGroup != null)
                {
                    foreach (var monitor in group.Monitors)
                    {
                        // Monitors are matched on MonitorHandler; a monitor with no registry match
                        // keeps its current IsActive value.
                        var registryMonitor = registryGroup.Monitors.SingleOrDefault(mr => mr.MonitorHandler == monitor.MonitorHandler);

                        if (registryMonitor != null)
                        {
                            monitor.IsActive = registryMonitor.IsActive;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Delete all walls from registry
        /// </summary>
        private void RemoveAllWallsFromRegistry()
        {
            // The key is opened writable so its subkeys can be deleted; OpenSubKey returns null if
            // the key does not exist.
            using (var rk = _registryService.GetHLocalRegisteryKey().OpenSubKey(SpacedeskConstants.BaseSettingsKey, true))
            {
                if (rk != null)
                {
                    var subKeys = rk?.GetSubKeyNames();
                    if (subKeys != null)
                    {
                        // Any subkey whose name contains the wall name as a substring is selected.
                        var wallKeys = Array.FindAll(subKeys, wall => wall.Contains(SpacedeskConstants.WallName));
                        foreach (var wallKey in wallKeys)
                        {
                            try
                            {
                                // A failure on one subkey is swallowed so the remaining keys are
                                // still deleted.
                                rk.DeleteSubKeyTree(wallKey);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            }
        }
    }
}
