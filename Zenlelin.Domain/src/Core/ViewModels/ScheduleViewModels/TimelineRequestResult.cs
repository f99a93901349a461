/*
 * For one date, lists each monitor with its Schedule entities. Both lists start empty, so results
 * can be appended without null checks.
 */
using System;
using System.Collections.Generic;
using Zenlelin.Domain.Core.Entities;

namespace Zenlelin.Domain.Core.ViewModels.ScheduleViewModels
{
    public class TimelineRequestResult
    {
        public DateTime Date { get; set; }
        public List<TimelineRequestItem> TimelineRequestItems { get; set; } = new List<TimelineRequestItem>();

        public class TimelineRequestItem
        {
            public Monitor Monitor { get; set; }

            public List<Schedule> ScheduleItems { get; set; } = new List<Schedule>();
        }
    }
}
