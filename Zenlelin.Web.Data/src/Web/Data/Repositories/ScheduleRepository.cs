using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using Zenlelin.Domain.Core.Common.Attributes;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Infrastructure.Interfaces.Repositories;
using Zenlelin.Web.Data.Helpers;
using Zenlelin.Web.Data.Repositories.Base;

namespace Zenlelin.Web.Data.Repositories
{
    /// <summary>
    /// Playlist schedules of monitors. Every schedule read comes with its full playlist, as the
    /// playlist repository reads it, since the agent fetches the files the playlist names.
    /// </summary>
    public class ScheduleRepository : GenericRepository<Schedule>, IScheduleRepository
    {
        private readonly PlaylistRepository _playlistRepository;

        public ScheduleRepository(string connectionString)
            : base(connectionString)
        {
            _playlistRepository = new PlaylistRepository(connectionString);
        }

        #region Select

        public async Task<Schedule> GetOneAsync(int id)
        {
            // Null when no schedule has this id.
            return (await SelectSchedulesAsync(id, null, null, true)).FirstOrDefault();
        }

        public async Task<IEnumerable<Schedule>> SelectByMachineAsync(string physicalAddress, bool includeInactive)
        {
            return await SelectSchedulesAsync(null, physicalAddress, null, includeInactive);
        }

        /// <summary>
        /// Schedules that are turned off come back too, so a caller can tell them apart itself.
        /// </summary>
        public async Task<IEnumerable<Schedule>> SelectByMonitorAsync(string monitorHandler, string physicalAddress)
        {
            return await SelectSchedulesAsync(null, physicalAddress, monitorHandler, true);
        }

        /// <summary>
        /// The schedules of every monitor that fall on the date; onlyCurrent keeps those running
        /// at its time of day.
        /// </summary>
        public async Task<IEnumerable<Schedule>> SelectByDatetimeAsync(DateTime date, bool onlyCurrent)
        {
            return await SelectSchedulesByDatetimeAsync(date, null, null, false, onlyCurrent);
        }

        public async Task<IEnumerable<Schedule>> SelectByDatetimeAndMonitorAsync(DateTime date, string monitorHandler, string physicalAddress, bool includeInactive)
        {
            return await SelectSchedulesByDatetimeAsync(date, physicalAddress, monitorHandler, includeInactive, false);
        }

        #endregion

        #region Add, update, delete

        /// <summary>
        /// Returns the stored schedule, read back with its playlist.
        /// </summary>
        public async Task<Schedule> AddAsync(Schedule entity)
        {
            var id = await SetScheduleAsync(entity);

            return await GetOneAsync(id);
        }

        public async Task<Schedule> UpdateAsync(Schedule entity)
        {
            await SetScheduleAsync(entity);

            return await GetOneAsync(entity.Id);
        }

        public async Task TurnScheduleOn(int id)
        {
            await UpdateScheduleStateAsync(id, true);
        }

        public async Task TurnScheduleOff(int id)
        {
            await UpdateScheduleStateAsync(id, false);
        }

        public async Task DeleteAsync(int[] ids)
        {
            var paramss = new DynamicParameters();
            paramss.Add("@Ids", ParametersPreprocess.JoinIds(ids));
            paramss.Add("@schema", DataConstants.DefaultSchema);
            paramss.Add("@table", "_Schedules");

            await DbManager.DataExecAsync("usp_Delete_Generic", paramss);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Every Schedule property without DatabaseIgnore is sent as a parameter named after it.
        /// An Id of 0 inserts; the procedure returns the schedule's id.
        /// </summary>
        private async Task<int> SetScheduleAsync(Schedule entity)
        {
            var paramss = new DynamicParameters();
            var properties = typeof(Schedule).GetProperties()
                .Where(propertyInfo => !propertyInfo.GetCustomAttributes(typeof(DatabaseIgnore), false).Any());

            foreach (var propertyInfo in properties)
            {
                paramss.Add("@" + propertyInfo.Name, propertyInfo.GetValue(entity, null), direction: ParameterDirection.Input);
            }

            return await DbManager.DataInsertAsync("usp_Set_Schedule", paramss);
        }

        private async Task UpdateScheduleStateAsync(int id, bool on)
        {
            var paramss = new DynamicParameters();
            paramss.Add("@Id", id);
            paramss.Add("@On", on);

            await DbManager.DataExecAsync("usp_Update_Schedule_On", paramss);
        }

        /// <summary>
        /// By schedule id, by machine, or by monitor when the handler is given too.
        /// </summary>
        private async Task<IEnumerable<Schedule>> SelectSchedulesAsync(int? id, string physicalAddress, string monitorHandler, bool includeInactive)
        {
            var paramss = new DynamicParameters();
            paramss.Add("@Id", id);
            paramss.Add("@MachinePhysicalAddress", physicalAddress);
            paramss.Add("@MonitorHandler", monitorHandler);
            paramss.Add("@IncludeInactive", includeInactive);

            return await QuerySchedulesAsync("usp_Select_Schedules", paramss);
        }

        private async Task<IEnumerable<Schedule>> SelectSchedulesByDatetimeAsync(DateTime date, string physicalAddress, string monitorHandler, bool includeInactive, bool onlyCurrent)
        {
            var paramss = new DynamicParameters();
            paramss.Add("@Date", date);
            paramss.Add("@MachinePhysicalAddress", physicalAddress);
            paramss.Add("@MonitorHandler", monitorHandler);
            paramss.Add("@IncludeInactive", includeInactive);
            paramss.Add("@OnlyCurrent", onlyCurrent);

            return await QuerySchedulesAsync("usp_Select_Schedules_By_Datetime", paramss);
        }

        /// <summary>
        /// Reads the schedules, then gives each the full playlist it plays, read once per
        /// playlist.
        /// </summary>
        private async Task<IEnumerable<Schedule>> QuerySchedulesAsync(string spName, DynamicParameters paramss)
        {
            var schedules = (await DbManager.DataQueryAsync<Schedule>(spName, paramss)).ToList();
            var playlists = new Dictionary<int, Playlist>();

            foreach (var schedule in schedules)
            {
                if (!playlists.TryGetValue(schedule.PlaylistId, out var playlist))
                {
                    playlists.Add(schedule.PlaylistId, playlist = await _playlistRepository.GetOneAsync(schedule.PlaylistId));
                }

                schedule.Playlist = playlist;
            }

            return schedules;
        }

        #endregion
    }
}
