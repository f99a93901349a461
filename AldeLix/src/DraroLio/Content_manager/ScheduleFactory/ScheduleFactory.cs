/*
 * Picks the scheduler implementation for a schedule from its ScheduleType. Daily, Weekly and
 * ByDate each map to their own scheduler, and any other type value raises
 * UnsupportedScheduleTypeException.
 */
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.Enumerations;
using Zenlelin.Domain.Core.Exceptions;
using AldeLix.DraroLio.Content_manager.ScheduleFactory.Actions;
using AldeLix.DraroLio.Content_manager.ScheduleFactory.Interfaces;
using System;
using System.Collections.Generic;

namespace AldeLix.DraroLio.Content_manager.ScheduleFactory
{
    public static class ScheduleFactory
    {
        /// <summary>
        /// Each entry builds a new scheduler instance on every call.
        /// </summary>
        private static readonly Dictionary<ScheduleType, Func<Schedule, IScheduler>> Map = new Dictionary<ScheduleType, Func<Schedule, IScheduler>>
        {
            [ScheduleType.Daily] = schedule => new DailyScheduler(),
            [ScheduleType.Weekly] = schedule => new WeeklyScheduler(),
            [ScheduleType.ByDate] = schedule => new DateScheduler()
        };

        private static Func<Schedule, IScheduler> GetScheduler(ScheduleType type)
        {
            Func<Schedule, IScheduler> scheduler;
            // TryGetValue leaves the delegate null for a missing key, and Create turns that into
            // an exception.
            Map.TryGetValue(type, out scheduler);
            return scheduler;
        }

        public static IScheduler Create(Schedule schedule)
        {
            // The integer ScheduleType is cast to the enum without a range check, so an undefined
            // number simply misses the map.
            var scheduler = GetScheduler((ScheduleType)schedule.ScheduleType);
            if (scheduler == null)
            {
                throw new UnsupportedScheduleTypeException((ScheduleType)schedule.ScheduleType);
            }

            return scheduler(schedule);
        }
    }
}
