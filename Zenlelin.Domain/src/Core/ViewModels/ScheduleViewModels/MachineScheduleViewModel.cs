using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Zenlelin.Domain.Core.Common.Attributes;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.Enumerations.ScheduleEnums;

namespace Zenlelin.Domain.Core.ViewModels.ScheduleViewModels
{
    /// <summary>
    /// Adds the target machine addresses to a schedule and checks the schedule's inner consistency
    /// when the model is validated.
    /// </summary>
    public class MachineScheduleViewModel : MachineSchedule, IValidatableObject
    {
        [Required]
        [MachineAddressList]
        public IList<string> PhysicalAddresses { get; set; }

        /// <summary>
        /// Returns every failure found rather than stopping at the first, so a caller can report
        /// all problems at once; an empty list means the model passed.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var result = new List<ValidationResult>();

            // Monthly schedules are checked only for paired hour and minute values and for equal
            // on/off display times; any other schedule type returns an empty result.
            if (ScheduleType == MachineScheduleType.Monthly)
            {
                // either both or none of props should be selected

                if ((RestartTimeHour.HasValue && !RestartTimeMinute.HasValue) || (!RestartTimeHour.HasValue && RestartTimeMinute.HasValue) ||
                    (ShutdownTimeHour.HasValue && !ShutdownTimeMinute.HasValue) || (!ShutdownTimeHour.HasValue && ShutdownTimeMinute.HasValue) ||
                    (RestartAppTimeHour.HasValue && !RestartAppTimeMinute.HasValue) || (!RestartAppTimeHour.HasValue && RestartAppTimeMinute.HasValue) ||
                    (DisplaysOffTimeHour.HasValue && !DisplaysOffTimeMinute.HasValue) || (!DisplaysOffTimeHour.HasValue && DisplaysOffTimeMinute.HasValue))
                {
                    // One message covers all four action pairs, so a single mismatched pair such
                    // as RestartTimeHour 3 with no minute gives one error naming no property.
                    result.Add(new ValidationResult("Both hours and minutes should be selected for scheduled action"));
                }

                // Only exact equality is rejected, so 22:00 off and 06:00 on is accepted, and the
                // check is skipped if any of the four values is missing.
                if (DisplaysOffTimeHour.HasValue 
                    && DisplaysOffTimeMinute.HasValue
                    && DisplaysOnTimeHour.HasValue 
                    && DisplaysOnTimeMinute.HasValue 
                    && DisplaysOffTimeHour.Value == DisplaysOnTimeHour.Value 
                    && DisplaysOffTimeMinute.Value == DisplaysOnTimeMinute.Value)
                {
                    result.Add(new ValidationResult("Time when displays should be turned on cannot be equal to time to turn then off."));
                }
            }

            else if (ScheduleType == MachineScheduleType.Daily)
            {
                // daily schedule(s) should meet this criteria :
                //    1. Unique DayOfWeek should be defined across daily schedules
                //    2. Unique action is assigned per each (DayOfWeek + HourOfAction + MinuteOfAction) tuple

                if (MachineDailySchedules.Any())
                {
                    // check XX1
                    // get all the DayOfWeek(s) from MachineDailySchedules model prop
                    // then, get DayOfWeek(s) which appear multiple times in DailySchedules prop
                    var dayOfWeekRepeatedItems = MachineDailySchedules
                        .GroupBy(x => x.DayOfWeek)
                        .Where(g => g.Count() > 1)
                        .ToList();

                    // if one or more DayOfWeek(s) are included multiple times in collection
                    // add a XX1 validation error
                    if (dayOfWeekRepeatedItems.Any())
                    {
                        // One error is added per repeated day, so Monday listed three times gives
                        // one error, not two.
                        foreach (var dayOfWeekItem in dayOfWeekRepeatedItems)
                        {
                            result.Add(
                                new ValidationResult(
                                    $"DayOfWeek '{dayOfWeekItem.Key}' appears multiple times. Each day should be unique in daily schedules.",
                                    new[] {"MachineDailySchedules"}));
                        }
                    }

                    // check XX2
                    // get all unique scheduled actions from MachineDailySchedules' MachineScheduleAction(s)
                    // then, get action(s) which appear multiple times in DailySchedules prop

                    var actionHourMinuteRepeatedItems = MachineDailySchedules // all schedule + action(s) for daily schedule type
                        .SelectMany(ds => ds.ScheduleActions, (ds, a) => new {ds.DayOfWeek, a.ActionHour, a.ActionMinute}) // get all action from within schedules
                        .ToList()
                        .GroupBy(x => new {x.DayOfWeek, x.ActionHour, x.ActionMinute})
                        .Where(g => g.Count() > 1)
                        .ToList();

                    // if one or more hour + minute combination(s) are repeated -> this leads to XX2 case
                    // because in this case we're trying to assign more than 1 action to the given hour and minute pair
                    if (actionHourMinuteRepeatedItems.Any())
                    {
                        // Repeats are grouped by DayOfWeek, hour and minute, ignoring action type,
                        // so a 08:00 action on Monday and another 08:00 action on Tuesday give no
                        // error.
                        foreach (var actionItem in actionHourMinuteRepeatedItems)
                        {
                            // The D2 format pads to two digits, so hour 7 and minute 5 show as
                            // 07:05.
                            result.Add(
                                new ValidationResult(
                                        $"Schedule actions at {actionItem.Key.ActionHour:D2}:{actionItem.Key.ActionMinute:D2} appears multiple times. " +
                                        $"Each time should be unique per action type.",
                                    new[] { "MachineDailySchedules" }));
                        }
                    }


                }
            }

            return result;
        }
    }
}
