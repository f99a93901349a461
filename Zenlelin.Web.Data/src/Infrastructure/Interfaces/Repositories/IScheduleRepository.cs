using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Zenlelin.Domain.Core.Entities;

namespace Zenlelin.Infrastructure.Interfaces.Repositories
{
    public interface IScheduleRepository
    {
        Task<Schedule> GetOneAsync(int id);
        Task<IEnumerable<Schedule>> SelectByMachineAsync(string physicalAddress, bool includeInactive);
        /// <summary>
        /// A monitor is named by its handler together with the machine's physical address.
        /// </summary>
        Task<IEnumerable<Schedule>> SelectByMonitorAsync(string monitorHandler, string physicalAddress);
        /// <summary>
        /// This select takes onlyCurrent, where the other date select takes includeInactive.
        /// </summary>
        Task<IEnumerable<Schedule>> SelectByDatetimeAsync(DateTime date, bool onlyCurrent);
        Task<IEnumerable<Schedule>> SelectByDatetimeAndMonitorAsync(DateTime date, string monitorHandler, string physicalAddress, bool includeInactive);
        Task<Schedule> AddAsync(Schedule entity);
        Task<Schedule> UpdateAsync(Schedule entity);
        Task TurnScheduleOn(int id);
        Task TurnScheduleOff(int id);
        Task DeleteAsync(int[] ids);
    }
}
