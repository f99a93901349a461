/*
 * Declares asynchronous schedule management. Schedules can be added for one monitor or a list of
 * them and queried by date, timeline, request parameters or machine physical address. A schedule
 * can be switched on or off, updated or removed by integer id.
 */
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.ViewModels.ScheduleViewModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zenlelin.Services.Interfaces
{
    public interface IScheduleService
    {
        Task AddScheduleAsync(CreateScheduleDTO model);
        Task AddScheduleForListOfMonitorsAsync(CreateSheduleForListOfMonitorDTO model);
        /// <summary>
        /// date is optional, and the contract does not fix which day a null stands for.
        /// </summary>
        Task<List<Schedule>> GetAllSchedulesByDateAsync(DateTime? date = null);
        Task<TimelineRequestResult> GetByTimelineRequestAsync(TimelineRequestParameters parameters);
        Task<Schedule> GetScheduleByIdAsync(int id);
        Task<ScheduleRequestResult> GetScheduleByScheduleRequestAsync(ScheduleRequestParameters parameters);
        /// <summary>
        /// onlyActive defaults to true, so callers must pass false to get inactive schedules too.
        /// </summary>
        Task<List<Schedule>> GetSchedulesByMachineAsync(string physicalAddress, bool onlyActive = true);
        Task RemoveScheduleAsync(int id);
        Task TurnOffScheduleAsync(int id);
        Task TurnOnScheduleAsync(int id);
        Task UpdateScheduleAsync(UpdateScheduleDTO model);
    }
}
