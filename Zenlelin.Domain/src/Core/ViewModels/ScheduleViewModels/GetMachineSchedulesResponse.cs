/*
 * Describes a machine's weekly schedule as per-day lists of actions, each with an action type and
 * an hour and minute.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Zenlelin.Domain.Core.Common.Attributes;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.Enumerations.ScheduleEnums;

namespace Zenlelin.Domain.Core.ViewModels.ScheduleViewModels
{
    public class MachineDailyScheduleViewModel
    {
        public DayOfWeek DayOfWeek { get; set; }

        /// <summary>
        /// Starts as an empty list, so callers can add actions without checking for null.
        /// </summary>
        public List<MachineScheduleActionViewModel> ScheduleActions { get; set; } = new List<MachineScheduleActionViewModel>();
    }

    public class MachineScheduleActionViewModel
    {
        public ScheduleActionType ScheduleActionType { get; set; }

        public int ActionHour { get; set; }

        public int ActionMinute { get; set; }
    }
}
