/*
 * Nests schedule results first by date and then by monitor, alongside a calendar mode. Each date
 * item holds per-monitor entries, and each entry holds that monitor's Schedule entities.
 */
using System;
using System.Collections.Generic;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.Enumerations;

namespace Zenlelin.Domain.Core.ViewModels.ScheduleViewModels
{
    public class ScheduleRequestResult
    {
        public ScheduleCalendarMode ScheduleCalendarMode { get; set; }

        /// <summary>
        /// Every list at each level starts empty rather than null, so builders can append directly.
        /// </summary>
        public List<ScheduleRequestItem> ScheduleRequestItems { get; set; } = new List<ScheduleRequestItem>();

        public class ScheduleRequestItem
        {
            public DateTime Date { get; set; }

            public List<MonitorSchedulesItem> MonitorSchedulesItems { get; set; } = new List<MonitorSchedulesItem>();
        }

        public class MonitorSchedulesItem
        {
            public Monitor Monitor { get; set; }

            public List<Schedule> ScheduleItems { get; set; } = new List<Schedule>();
        }
    }
}
