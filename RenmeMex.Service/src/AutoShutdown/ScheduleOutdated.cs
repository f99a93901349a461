using System;

namespace RenmeMex.Service.AutoShutdown
{
    /// <summary>
    /// The older schedules file (root "Schedules"): one time of day per action, kept in a date.
    /// An unset time reads as the default date.
    /// </summary>
    public class ScheduleOutdated
    {
        public DateTime Restart { get; set; }

        public DateTime Shutdown { get; set; }

        public DateTime DisplaysOff { get; set; }

        public DateTime DisplaysOn { get; set; }

        public string PhysicalAddress { get; set; }
    }
}
