using System;
using System.Collections.Generic;

namespace Zenlelin.Domain.Core.ViewModels.ScheduleViewModels
{
    /// <summary>
    /// The same schedule of one playlist on each of the monitors given.
    /// </summary>
    public class CreateSheduleForListOfMonitorDTO
    {
        /// <summary>
        /// Every monitor listed shares the timing fields below, in place of CreateScheduleDTO's
        /// single address and handler.
        /// </summary>
        public List<MonitorForSheduleModel> Monitors { get; set; }

        public int PlaylistId { get; set; }

        /// <summary>
        /// An int, as in CreateScheduleDTO, so any number binds.
        /// </summary>
        public int ScheduleType { get; set; }

        public TimeSpan? StartTime { get; set; }

        public TimeSpan? EndTime { get; set; }

        public bool AllDay { get; set; }

        public bool Monday { get; set; }

        public bool Tuesday { get; set; }

        public bool Wednesday { get; set; }

        public bool Thursday { get; set; }

        public bool Friday { get; set; }

        public bool Saturday { get; set; }

        public bool Sunday { get; set; }

        public DateTime? StartDate { get; set; }

        public DateTime? EndDate { get; set; }
    }
}
