using System;
using Zenlelin.Domain.Core.Entities;
using AldeLix.DraroLio.Util;

namespace AldeLix.DraroLio.Content_manager.ScheduleFactory.Interfaces
{
    /// <summary>
    /// Works out when a schedule next starts and stops.
    /// </summary>
    public interface IScheduler
    {
        /// <summary>
        /// The next start trigger and its stop trigger, or null when the schedule will not run
        /// again.
        /// </summary>
        Tuple<ScheduleTrigger, ScheduleTrigger> CreateNextTriggers(Schedule item);
    }
}
