/*
 * Holds a machine's schedule type plus optional hour and minute pairs for restart, shutdown, app
 * restart, and displays off and on, along with per-day schedules. Each time is split into a
 * nullable hour and minute, so an unset time stays null rather than reading as midnight.
 * MachineDailySchedules starts as an empty list.
 */
using System.Collections.Generic;

using Zenlelin.Domain.Core.Enumerations;
using ScheduleEnums = Zenlelin.Domain.Core.Enumerations.ScheduleEnums;
using Zenlelin.Domain.Core.ViewModels.ScheduleViewModels;

namespace Zenlelin.Domain.Core.Entities
{
    public class MachineSchedule
    {
        public ScheduleEnums.MachineScheduleType ScheduleType { get; set; }

        public int? RestartTimeHour { get; set; }

        public int? RestartTimeMinute { get; set; }

        public int? ShutdownTimeHour { get; set; }

        public int? ShutdownTimeMinute { get; set; }

        public int? RestartAppTimeHour { get; set; }

        public int? RestartAppTimeMinute { get; set; }

        public int? DisplaysOffTimeHour { get; set; }

        public int? DisplaysOffTimeMinute { get; set; }

        public int? DisplaysOnTimeHour { get; set; }

        public int? DisplaysOnTimeMinute { get; set; }

        public List<MachineDailyScheduleViewModel> MachineDailySchedules { get; set; } = new List<MachineDailyScheduleViewModel>();
    }
}
