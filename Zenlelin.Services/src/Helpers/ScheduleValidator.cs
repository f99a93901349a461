/*
 * Checks schedules before they are stored. ValidateScheduleModel enforces required fields and time
 * order by schedule type, and ValidateTimeOverlapping rejects a schedule that overlaps any other
 * active schedule in the given set. Overlap is decided by the pair of types, target first and
 * existing second, and is passed to the Schedule entity's helpers for weekdays, dates and time
 * windows. When either side is all day, the test shrinks to day or date overlap, because a whole
 * day covers any time window. Violations come out as exceptions, not return values.
 */
namespace Zenlelin.Services.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Zenlelin.Domain.Core.Constants.Web;
    using Zenlelin.Domain.Core.Entities;
    using Zenlelin.Domain.Core.Enumerations;
    using Zenlelin.Domain.Core.Exceptions;

    public static class ScheduleValidator
    {
        public static void ValidateTimeOverlapping(Schedule targetSchedule, IEnumerable<Schedule> existingSchedules)
        {
            // Null or empty input passes at once.
            if (existingSchedules == null || !existingSchedules.Any())
            {
                return;
            }

            // An entry with the target's own Id is skipped, so an edited schedule is not compared
            // with its stored copy; Any stops at the first overlap.
            if (existingSchedules.Where(existingSchedule => existingSchedule.Id != targetSchedule.Id)
                .Any(existingSchedule => IsTimeOverlapping(targetSchedule, existingSchedule)))
            {
                throw new ScheduleTimeOverlappingException(ScheduleValidatorMessagesConstants.TimePeriodOverlapping);
            }
        }

        public static void ValidateScheduleModel(Schedule target)
        {
            // Time-based schedules need both times; start after end is rejected only when the
            // start and end dates fall on the same day, e.g. 18:00 to 09:00 on one date fails,
            // while the same times across two dates pass.
            if (!target.AllDay)
            {
                if (target.StartTime == null)
                {
                    throw new ArgumentException(ScheduleValidatorMessagesConstants.StartTimeNotSpecified);
                }

                if (target.EndTime == null)
                {
                    throw new ArgumentException(ScheduleValidatorMessagesConstants.EndTimeNotSpecified);
                }

                if (target.StartDate.HasValue && target.EndDate.HasValue)
                {
                    if (target.StartDate.Value.Date == target.EndDate.Value.Date && target.StartTime > target.EndTime)
                    {
                        throw new ArgumentException(ScheduleValidatorMessagesConstants.StartTimeGreaterThanEndTime);
                    }
                }
            }

            // Weekly schedules need at least one weekday; Daily has no type-specific check here.
            if (target.ScheduleType == (int)ScheduleType.Weekly)
            {
                if (!target.GetDaysOfWeek().Any())
                {
                    throw new ArgumentException(ScheduleValidatorMessagesConstants.WeekDayNotSpecified);
                }
            }

            // By-date schedules need both dates, with the start date not after the end date,
            // compared by date only.
            if (target.ScheduleType == (int)ScheduleType.ByDate)
            {
                if (target.StartDate == null)
                {
                    throw new ArgumentException(ScheduleValidatorMessagesConstants.StartTimeNotSpecified);
                }

                if (target.EndDate == null)
                {
                    throw new ArgumentException(ScheduleValidatorMessagesConstants.EndTimeNotSpecified);
                }

                if (target.StartDate.Value.Date > target.EndDate.Value.Date)
                {
                    throw new ArgumentException(ScheduleValidatorMessagesConstants.StartTimeGreaterThanEndTime);
                }
            }
        }

        /// <summary>
        /// Only the existing schedule's On flag is checked; the target's own flag has no effect on
        /// the result.
        /// </summary>
        private static bool IsTimeOverlapping(Schedule targetSchedule, Schedule existingSchedule)
        {
            // existing schedule is not active
            if (!existingSchedule.On)
            {
                return false;
            }

            switch ((ScheduleType)targetSchedule.ScheduleType)
            {
                // A Daily target covers every date, so the existing type is not inspected: all-day
                // on either side collides, otherwise only the time windows decide.
                case ScheduleType.Daily:
                    {
                        if (targetSchedule.AllDay)
                        {
                            return true;
                        }

                        if (existingSchedule.AllDay)
                        {
                            return true;
                        }

                        return existingSchedule.IsTimeOverlapsWith(targetSchedule);
                    }

                case ScheduleType.Weekly:
                    // Weekly target: a Daily existing schedule behaves as above, while weekly and
                    // by-date ones first need shared days.
                    switch ((ScheduleType)existingSchedule.ScheduleType)
                    {
                        case ScheduleType.Daily:
                            {
                                if (targetSchedule.AllDay)
                                {
                                    return true;
                                }

                                if (existingSchedule.AllDay)
                                {
                                    return true;
                                }

                                return existingSchedule.IsTimeOverlapsWith(targetSchedule);
                            }

                        // Shared weekdays are required, and time overlap is also required unless
                        // either side is all day.
                        case ScheduleType.Weekly:
                            {
                                if (targetSchedule.AllDay)
                                {
                                    return existingSchedule.IsDaysOfWeekOverlapsWith(targetSchedule);
                                }

                                if (existingSchedule.AllDay)
                                {
                                    return existingSchedule.IsDaysOfWeekOverlapsWith(targetSchedule);
                                }

                                return existingSchedule.IsDaysOfWeekOverlapsWith(targetSchedule) &&
                                       existingSchedule.IsTimeOverlapsWith(targetSchedule);
                            }

                        // The target's weekdays are tested against the dates of the existing
                        // by-date schedule, with time checked only when neither side is all day.
                        case ScheduleType.ByDate:
                            {
                                if (targetSchedule.AllDay)
                                {
                                    return targetSchedule.IsDaysOfWeekOverlapsToDateOf(existingSchedule);
                                }

                                if (existingSchedule.AllDay)
                                {
                                    return targetSchedule.IsDaysOfWeekOverlapsToDateOf(existingSchedule);
                                }

                                return targetSchedule.IsDaysOfWeekOverlapsToDateOf(existingSchedule) &&
                                       existingSchedule.IsTimeOverlapsWith(targetSchedule);
                            }
                    }

                    // Reached only when the existing type is none of the three handled cases,
                    // giving false at the end.
                    break;
                case ScheduleType.ByDate:
                    switch ((ScheduleType)existingSchedule.ScheduleType)
                    {
                        case ScheduleType.Daily:
                            {
                                if (targetSchedule.AllDay)
                                {
                                    return true;
                                }

                                if (existingSchedule.AllDay)
                                {
                                    return true;
                                }

                                return existingSchedule.IsTimeOverlapsWith(targetSchedule);
                            }

                        case ScheduleType.Weekly:
                            {
                                if (targetSchedule.AllDay)
                                {
                                    // The receiver flips here: the existing weekly schedule's
                                    // weekdays are tested against the target's dates, mirroring
                                    // the Weekly-versus-ByDate case.
                                    return existingSchedule.IsDaysOfWeekOverlapsToDateOf(targetSchedule);
                                }

                                if (existingSchedule.AllDay)
                                {
                                    return existingSchedule.IsDaysOfWeekOverlapsToDateOf(targetSchedule);
                                }

                                return existingSchedule.IsDaysOfWeekOverlapsToDateOf(targetSchedule) &&
                                       existingSchedule.IsTimeOverlapsWith(targetSchedule);
                            }

                        case ScheduleType.ByDate:
                            {
                                // Two by-date schedules: date overlap alone decides when either is
                                // all day; otherwise IsByDateScheduleOverlapsWith decides.
                                if (targetSchedule.AllDay)
                                {
                                    return existingSchedule.IsDateOverlapsWith(targetSchedule);
                                }

                                if (existingSchedule.AllDay)
                                {
                                    return existingSchedule.IsDateOverlapsWith(targetSchedule);
                                }

                                return existingSchedule.IsByDateScheduleOverlapsWith(targetSchedule);
                            }
                    }

                    break;
            }

            // Target types other than Daily, Weekly and ByDate, and unmatched existing types,
            // count as no overlap.
            return false;
        }
    }
}
