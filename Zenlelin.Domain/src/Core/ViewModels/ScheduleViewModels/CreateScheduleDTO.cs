using System;

namespace Zenlelin.Domain.Core.ViewModels.ScheduleViewModels
{
    /// <summary>
    /// A schedule of one playlist on one monitor. ScheduleType holds a ScheduleTypes value; the
    /// dates matter for monthly schedules and the weekdays for weekly ones.
    /// </summary>
    public class CreateScheduleDTO
    {
        public string MachinePhysicalAddress { get; set; }

        public string MonitorHandler { get; set; }

        public int PlaylistId { get; set; }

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
