/*
 * Saves a preset and its nested monitor groups through stored procedures, and rebuilds preset
 * object graphs from the flat rows the select procedures return. Creating inserts the preset
 * first, then uses the returned id as the parent key for the extended group, the mirror groups and
 * the walls. Each group's returned id becomes the parent key for its monitors and for the optional
 * per-monitor records, and the new preset is then read back by id. Reading has Dapper split every
 * row into six objects, and a mapping callback merges repeated presets and groups by Id and
 * attaches each monitor to its group.
 */
namespace Zenlelin.Web.Data.Repositories
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using AutoMapper;
    using Dapper;
    using Domain.Core.Constants.Web;
    using Domain.Core.Entities.WallEntities;
    using Domain.Core.Exceptions;
    using Infrastructure.Interfaces.Repositories;
    using Base;
    using Domain.Core.Enumerations.WallsEnums;

    /// <summary>
    /// Repository for presets; connection handling comes from the generic base, and the mapper is
    /// needed only when rebuilding groups on read.
    /// </summary>
    public class PresetRepository : GenericRepository<Preset>, IPresetRepository
    {
        /// <summary>
        /// Converts the flat MapMonitorGroup read from a row into an ExtendedGroup, MirrorGroup or
        /// Wall, depending on the row's group type.
        /// </summary>
        private readonly IMapper _mapper;

        public PresetRepository(string connectionString, IMapper mapper) : base(connectionString)
        {
            _mapper = mapper;
        }

        /// <summary>
        /// Inserts a whole preset tree step by step and returns a freshly loaded copy. The input
        /// object is not updated with the new ids.
        /// </summary>
        public async Task<Preset> CreatePresetAsync(Preset preset)
        {
            var dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("@Title", preset.Title);
            dynamicParameters.Add("@MachinePhysicalAddress", preset.MachinePhysicalAddress);
            dynamicParameters.Add("@Quality", preset.Quality);

            // The id returned here is the foreign key every group insert below needs, so the
            // preset row must be written before any of them.
            var presetId = await DbManager.DataInsertAsync("usp_Create_Preset", dynamicParameters);

            await CreateExtendedGroupAsync(preset.ExtendedGroup, presetId);
            await CreateMirrorGroupsAsync(preset.MirrorGroups, presetId);
            await CreateWallsAsync(preset.Walls, presetId);

            // Reloading returns ids assigned by the database and the stored state, not the
            // caller's object. If the reload finds nothing, GetPresetByIdAsync throws.
            return await GetPresetByIdAsync(presetId);
        }

        /// <summary>
        /// Writes the preset's single extended group and its monitors. extendedGroup must not be
        /// null, because its Monitors are enumerated.
        /// </summary>
        private async Task CreateExtendedGroupAsync(ExtendedGroup extendedGroup, int presetId)
        {
            var dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("@PresetId", presetId);
            // The group type tag is what the read side switches on to decide which kind of group a
            // row rebuilds.
            dynamicParameters.Add("@MonitorGroupType", MonitorGroupTypes.Extended);

            // The new group's id is passed to every monitor insert as its MonitorGroupId.
            var monitorGroupId = await DbManager.DataInsertAsync("usp_Create_Extended_Group", dynamicParameters);

            foreach (var monitor in extendedGroup.Monitors)
            {
                await CreateWallMonitorAsync(monitor, monitorGroupId);
            }
        }

        /// <summary>
        /// Each wall becomes one monitor group row, followed by its optional locked area and its
        /// monitors. Walls are written in enumeration order.
        /// </summary>
        private async Task CreateWallsAsync(IEnumerable<Wall> walls, int presetId)
        {
            foreach (var wall in walls)
            {
                var dynamicParameters = new DynamicParameters();
                dynamicParameters.Add("@PresetId", presetId);
                dynamicParameters.Add("@MonitorGroupType", MonitorGroupTypes.Wall);

                dynamicParameters.Add("@GroupId", wall.GroupId);
                dynamicParameters.Add("@WallIndex", wall.WallIndex);
                dynamicParameters.Add("@Title", wall.Title);
                dynamicParameters.Add("@ResolutionWidth", wall.ResolutionWidth);
                dynamicParameters.Add("@ResolutionHeight", wall.ResolutionHeight);
                dynamicParameters.Add("@Width", wall.Width);
                dynamicParameters.Add("@Height", wall.Height);
                dynamicParameters.Add("@IsInit", wall.IsInit);
                dynamicParameters.Add("@Rows", wall.Rows);
                dynamicParameters.Add("@Columns", wall.Columns);
                dynamicParameters.Add("@IsAligned", wall.IsAligned);
                dynamicParameters.Add("@IsGridVisible", wall.IsGridVisible);
                dynamicParameters.Add("@IsSizeLocked", wall.IsSizeLocked);
                dynamicParameters.Add("@IsCalibrated", wall.IsCalibrated);
                dynamicParameters.Add("@BeselCorrectionWidth", wall.BeselCorrectionWidth);
                dynamicParameters.Add("@BeselCorrectionHeight", wall.BeselCorrectionHeight);
                dynamicParameters.Add("@Zoom", wall.Zoom);

                // This one id serves as both the locked area's WallId and the monitors'
                // MonitorGroupId, so a wall is identified by its monitor group id.
                var monitorGroupId = await DbManager.DataInsertAsync("usp_Create_Wall", dynamicParameters);

                // A wall without a locked area writes no locked area row. On read, the wall's
                // LockedArea is whatever the row's locked area columns produce.
                if (wall.LockedArea != null)
                {
                    await CreateLockedAreaAsync(wall.LockedArea, monitorGroupId);
                }

                foreach (var monitor in wall.Monitors)
                {
                    await CreateWallMonitorAsync(monitor, monitorGroupId);
                }
            }
        }

        /// <summary>
        /// Stores the four edge values of a wall's locked area, keyed by the wall's monitor group
        /// id.
        /// </summary>
        private async Task CreateLockedAreaAsync(LockedArea lockedArea, int monitorGroupId)
        {
            var dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("@WallId", monitorGroupId);
            dynamicParameters.Add("@TopPoint", lockedArea.TopPoint);
            dynamicParameters.Add("@BottomPoint", lockedArea.BottomPoint);
            dynamicParameters.Add("@LeftPoint", lockedArea.LeftPoint);
            dynamicParameters.Add("@RightPoint", lockedArea.RightPoint);

            await DbManager.DataInsertAsync("usp_Create_Locked_Area", dynamicParameters);
        }

        /// <summary>
        /// Mirror groups carry only the shared group fields. Unlike walls, they have no grid,
        /// calibration, zoom or locked area.
        /// </summary>
        private async Task CreateMirrorGroupsAsync(IEnumerable<MirrorGroup> mirrorGroups, int presetId)
        {
            foreach (var mirrorGroup in mirrorGroups)
            {
                var dynamicParameters = new DynamicParameters();
                dynamicParameters.Add("@PresetId", presetId);
                dynamicParameters.Add("@MonitorGroupType", MonitorGroupTypes.Mirror);

                dynamicParameters.Add("@GroupId", mirrorGroup.GroupId);
                dynamicParameters.Add("@WallIndex", mirrorGroup.WallIndex);
                dynamicParameters.Add("@Title", mirrorGroup.Title);
                dynamicParameters.Add("@ResolutionWidth", mirrorGroup.ResolutionWidth);
                dynamicParameters.Add("@ResolutionHeight", mirrorGroup.ResolutionHeight);
                dynamicParameters.Add("@Width", mirrorGroup.Width);
                dynamicParameters.Add("@Height", mirrorGroup.Height);
                dynamicParameters.Add("@IsInit", mirrorGroup.IsInit);

                // As with walls, the returned group id links the monitors below to this mirror
                // group.
                var monitorGroupId = await DbManager.DataInsertAsync("usp_Create_Mirror_Group", dynamicParameters);

                foreach (var monitor in mirrorGroup.Monitors)
                {
                    await CreateWallMonitorAsync(monitor, monitorGroupId);
                }
            }
        }

        /// <summary>
        /// Writes one monitor row under a group, then its optional locked coordinates and artistic
        /// size. This is shared by all three group kinds.
        /// </summary>
        private async Task CreateWallMonitorAsync(WallMonitor monitor, int monitorGroupId)
        {
            var dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("@MonitorHandler", monitor.MonitorHandler);
            dynamicParameters.Add("@MonitorGroupId", monitorGroupId);
            dynamicParameters.Add("@WallIndex", monitor.WallIndex);
            dynamicParameters.Add("@ClientIP", monitor.ClientIP);
            dynamicParameters.Add("@DisplayText", monitor.DisplayText);
            dynamicParameters.Add("@ScreenName", monitor.ScreenName);
            dynamicParameters.Add("@MonitorIndex", monitor.MonitorIndex);
            dynamicParameters.Add("@Row", monitor.Row);
            dynamicParameters.Add("@Column", monitor.Column);
            dynamicParameters.Add("@Height", monitor.Height);
            dynamicParameters.Add("@Width", monitor.Width);
            dynamicParameters.Add("@LeftPosition", monitor.LeftPosition);
            dynamicParameters.Add("@TopPosition", monitor.TopPosition);
            dynamicParameters.Add("@Angle", monitor.Angle);
            dynamicParameters.Add("@CompressionQuality", monitor.CompressionQuality);
            dynamicParameters.Add("@CompressionSubSampling", monitor.CompressionSubSampling);
            dynamicParameters.Add("@Brightness", monitor.Brightness);
            dynamicParameters.Add("@Contrast", monitor.Contrast);
            dynamicParameters.Add("@IsActive", monitor.IsActive);
            dynamicParameters.Add("@FunctionType", monitor.FunctionType);
            dynamicParameters.Add("@IdMappingValue", monitor.IdMappingValue);
            dynamicParameters.Add("@GroupId", monitor.GroupId);
            dynamicParameters.Add("@IsRotated", monitor.IsRotated);

            // The result is not kept, because the child records below refer to the monitor by the
            // pair of MonitorHandler and group id, not by a returned id.
            await DbManager.DataInsertAsync("usp_Create_Wall_Monitor", dynamicParameters);

            // Each optional child is written only when present, so a monitor can have neither,
            // either or both.
            if (monitor.LockedCoordinates != null)
            {
                await CreateLockedCoordinatesAsync(monitor.LockedCoordinates, monitorGroupId, monitor.MonitorHandler);
            }

            if (monitor.ArtisticOwnSize != null)
            {
               await CreateArtisticOwnSizeAsync(monitor.ArtisticOwnSize, monitorGroupId, monitor.MonitorHandler);
            }
        }

        /// <summary>
        /// Keyed by monitor handler plus group id, so a handler that appears in two groups keeps
        /// separate locked coordinates in each.
        /// </summary>
        private async Task CreateLockedCoordinatesAsync(LockedCoordinates lockedCoordinates, int monitorGroupId, string monitorHandler)
        {
            var dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("@MonitorHandler", monitorHandler);
            dynamicParameters.Add("@MonitorGroupId", monitorGroupId);
            dynamicParameters.Add("@TopPoint", lockedCoordinates.TopPoint);
            dynamicParameters.Add("@LeftPoint", lockedCoordinates.LeftPoint);

            await DbManager.DataInsertAsync("usp_Create_Locked_Coordinates", dynamicParameters);
        }

        /// <summary>
        /// Stores a monitor's own height and width under the same handler and group key as its
        /// locked coordinates.
        /// </summary>
        private async Task CreateArtisticOwnSizeAsync(ArtisticOwnSize artisticOwnSize, int monitorGroupId, string monitorHandler)
        {
            var dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("@MonitorHandler", monitorHandler);
            dynamicParameters.Add("@MonitorGroupId", monitorGroupId);

            dynamicParameters.Add("@Height", artisticOwnSize.Height);
            dynamicParameters.Add("@Width", artisticOwnSize.Width);

            await DbManager.DataInsertAsync("usp_Create_Artistic_Own_Size", dynamicParameters);
        }

        /// <summary>
        /// Loads one preset by id as a full object graph. It throws RecordNotFoundException when no
        /// rows come back.
        /// </summary>
        public async Task<Preset> GetPresetByIdAsync(int id)
        {
            var dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("@Id", id);

            // Starts as null and is filled by the first row. It is passed by ref into MapPreset so
            // that the assignment outlives each callback.
            Preset mappedPreset = null;
            using (var connection = new SqlConnection(DbManager.ConnectionString))
            {
                // Dapper calls the lambda once per joined row, and the column names in splitOn
                // mark where each following object begins. The enumerable that QueryAsync returns
                // is ignored, because the merged result builds up in mappedPreset.
                await connection.QueryAsync<Preset, MapMonitorGroup, LockedArea, WallMonitor, LockedCoordinates, ArtisticOwnSize, Preset>(
                    "usp_Select_Preset_By_Id",
                    (preset, mapMonitorGroup, lockedArea, wallMonitor, lockedCoordinates, artisticOwnSize) =>
                    {
                        return MapPreset(preset, mapMonitorGroup, lockedArea, wallMonitor, lockedCoordinates, artisticOwnSize, ref mappedPreset);
                    },
                    dynamicParameters,
                    splitOn: "Id,Id,WallId,MonitorHandler,MonitorHandler,MonitorHandler",
                    commandType: System.Data.CommandType.StoredProcedure);
            }

            // With zero rows the callback never runs, so null means the id matched nothing. For id
            // 42 the message is formatted with 42.
            if (mappedPreset == null)
            {
                throw new RecordNotFoundException(string.Format(ExceptionMessagesWebConstants.PresetNotFound, id));
            }

            return mappedPreset;
        }

        /// <summary>
        /// Merges one row into the single preset being built. A preset with three monitors in one
        /// wall arrives as three rows, all naming the same preset and wall, and ends as one preset
        /// with one wall holding three monitors.
        /// </summary>
        private Preset MapPreset(
            Preset preset,
            MapMonitorGroup mapMonitorGroup,
            LockedArea lockedArea,
            WallMonitor wallMonitor,
            LockedCoordinates lockedCoordinates,
            ArtisticOwnSize artisticOwnSize,
            ref Preset mappedPreset)
        {
            // A monitor's child records are attached before the monitor is placed in its group.
            // Missing children leave these properties null.
            if (wallMonitor != null)
            {
                wallMonitor.LockedCoordinates = lockedCoordinates;
                wallMonitor.ArtisticOwnSize = artisticOwnSize;
            }

            // Only the first row's preset instance is kept. Later rows repeat the same preset
            // columns, and their instances are dropped.
            if (mappedPreset == null)
            {
                mappedPreset = preset;
            }

            // Each group is created only on the first row that names it, so a group's monitors
            // from later rows land in the same object.
            if (!WasMonitorGroupAdded(mappedPreset, mapMonitorGroup))
            {
                AddMonitorGroup(mappedPreset, mapMonitorGroup, lockedArea);
            }

            // Each row that carries a monitor contributes it, even when the group was just created
            // above; a group with no monitors gives a row with no monitor, which adds nothing. The
            // group must already exist, because the mirror and wall lookups call Monitors on the
            // found group.
            if (wallMonitor != null)
            {
                AddMonitorToGroup(mapMonitorGroup.MonitorGroupType, mapMonitorGroup.Id, wallMonitor, mappedPreset);
            }

            return mappedPreset;
        }

        /// <summary>
        /// Does the same merging as MapPreset, but across many presets, looking up each row's
        /// preset by Id in the shared list.
        /// </summary>
        private Preset MapPresets(
            Preset preset,
            MapMonitorGroup mapMonitorGroup,
            LockedArea lockedArea,
            WallMonitor wallMonitor,
            LockedCoordinates lockedCoordinates,
            ArtisticOwnSize artisticOwnSize,
            ICollection<Preset> presets)
        {
            if (wallMonitor != null)
            {
                wallMonitor.LockedCoordinates = lockedCoordinates;
                wallMonitor.ArtisticOwnSize = artisticOwnSize;
            }

            // The first row for a given preset Id adds that instance. Later rows for the same Id
            // reuse it instead of adding a duplicate.
            if (!presets.Any(addedPreset => addedPreset.Id == preset.Id))
            {
                presets.Add(preset);
            }

            // The check above guarantees exactly one match, so preserved is never null here.
            var preserved = presets.SingleOrDefault(addedPreset => addedPreset.Id == preset.Id);

            if (!WasMonitorGroupAdded(preserved, mapMonitorGroup))
            {
                AddMonitorGroup(preserved, mapMonitorGroup, lockedArea);
            }

            if (wallMonitor != null)
            {
                AddMonitorToGroup(mapMonitorGroup.MonitorGroupType, mapMonitorGroup.Id, wallMonitor, preserved);
            }

            return preset;
        }

        /// <summary>
        /// Places a monitor into the group it belongs to. A type outside the three handled ones
        /// adds nothing.
        /// </summary>
        private void AddMonitorToGroup(MonitorGroupTypes type, int monitorGroupId, WallMonitor wallMonitor, Preset preset)
        {
            switch (type)
            {
                case MonitorGroupTypes.Extended:
                    // A preset has one extended group, so no id lookup is needed.
                    preset.ExtendedGroup.Monitors.Add(wallMonitor);
                    break;
                case MonitorGroupTypes.Mirror:
                    // The group must already be in the list. The caller adds it first on the same
                    // row when it is new.
                    preset.MirrorGroups.SingleOrDefault(mirror => mirror.Id == monitorGroupId).Monitors.Add(wallMonitor);
                    break;
                case MonitorGroupTypes.Wall:
                    preset.Walls.SingleOrDefault(wall => wall.Id == monitorGroupId).Monitors.Add(wallMonitor);
                    break;
            }
        }

        /// <summary>
        /// Reports whether the row's group already exists on the preset, matched by group Id within
        /// its kind.
        /// </summary>
        private bool WasMonitorGroupAdded(Preset preset, MapMonitorGroup mapMonitorGroup)
        {
            if (mapMonitorGroup.MonitorGroupType == MonitorGroupTypes.Extended)
            {
                // For the extended kind this compares against the single existing group rather
                // than searching a list.
                return preset.ExtendedGroup.Id == mapMonitorGroup.Id;
            }

            if (mapMonitorGroup.MonitorGroupType == MonitorGroupTypes.Mirror)
            {
                return preset.MirrorGroups.Any(addedMirrors => addedMirrors.Id == mapMonitorGroup.Id);
            }

            if (mapMonitorGroup.MonitorGroupType == MonitorGroupTypes.Wall)
            {
                return preset.Walls.Any(addedWalls => addedWalls.Id == mapMonitorGroup.Id);
            }

            // For an unknown group type it returns false, which leads to AddMonitorGroup, and that
            // also ignores the type.
            return false;
        }

        /// <summary>
        /// Builds a group from the row via the mapper and attaches it to the preset.
        /// </summary>
        private void AddMonitorGroup(Preset preset, MapMonitorGroup mapMonitorGroup, LockedArea lockedArea)
        {
            switch (mapMonitorGroup.MonitorGroupType)
            {
                case MonitorGroupTypes.Extended:
                    var extendedGroup = _mapper.Map<ExtendedGroup>(mapMonitorGroup);

                    // Assigning replaces any extended group already present, while mirror groups
                    // and walls are appended.
                    preset.ExtendedGroup = extendedGroup;

                    break;
                case MonitorGroupTypes.Mirror:
                    var mirrorGroup = _mapper.Map<MirrorGroup>(mapMonitorGroup);

                    preset.MirrorGroups.Add(mirrorGroup);

                    break;
                case MonitorGroupTypes.Wall:
                    var wall = _mapper.Map<Wall>(mapMonitorGroup);

                    // The row's locked area is kept only for walls. For other group kinds it is
                    // discarded.
                    wall.LockedArea = lockedArea;

                    preset.Walls.Add(wall);

                    break;
            }
        }

        /// <summary>
        /// Loads every preset for one machine address. An address with no presets returns an empty
        /// list, not an exception.
        /// </summary>
        public async Task<IEnumerable<Preset>> GetPresetsByMachineAsync(string physicalAddress)
        {
            var dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("@MachinePhysicalAddress", physicalAddress);

            // Filled by MapPresets across all rows. Presets keep the order in which they first
            // appear in the result.
            var presets = new List<Preset>();
            using (var connection = new SqlConnection(DbManager.ConnectionString))
            {
                await connection.QueryAsync<Preset, MapMonitorGroup, LockedArea, WallMonitor, LockedCoordinates, ArtisticOwnSize, Preset>(
                    "usp_Select_Presets_By_Physical_Address",
                    (preset, mapMonitorGroup, lockedArea, wallMonitor, lockedCoordinates, artisticOwnSize) =>
                    {
                        return MapPresets(preset, mapMonitorGroup, lockedArea, wallMonitor, lockedCoordinates, artisticOwnSize, presets);
                    },
                    dynamicParameters,
                    splitOn: "Id,Id,WallId,MonitorHandler,MonitorHandler,MonitorHandler",
                    commandType: System.Data.CommandType.StoredProcedure);
            }

            return presets;
        }

        public async Task DeletePresetByIdAsync(int id)
        {
            var dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("@Id", id);

            // Removes the preset by id in one procedure call. Whatever happens to its groups and
            // monitors is up to that procedure.
            await DbManager.DataExecAsync("usp_Delete_Preset", dynamicParameters);
        }

        public async Task UpdatePresetTitleAsync(int id, string title)
        {
            var dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("@Id", id);
            dynamicParameters.Add("@Title", title);

            // Changes only the title. The groups and monitors are left untouched.
            await DbManager.DataUpdateAsync("usp_Update_Preset_Title", dynamicParameters);
        }
    }
}
