/*
 * Describes when a playlist runs on one monitor of a machine, either by weekday flags with a time
 * window or by a date range with times. It also holds the checks that tell whether two schedules
 * clash; each check compares this schedule with another and returns true on a clash.
 * IsTimeOverlapsWith writes adjusted times into the other schedule, so later checks on that object
 * see the shifted values. IsByDateScheduleOverlapsWith and IsDaysOfWeekOverlapsToDateOf throw an
 * ArgumentException when their required dates or times are missing, while the other checks return
 * false instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelin.Domain.Core.Common.Attributes;
using Zenlelin.Domain.Core.Constants.Web;
using Zenlelin.Domain.Core.Enumerations;

namespace Zenlelin.Domain.Core.Entities
{
    public class Schedule
    {
        public int Id { get; set; }
        public string MonitorHandler { get; set; }
        public string MachinePhysicalAddress { get; set; }

        [DatabaseIgnore]
        public DateTime DateCreated { get; set; }

        public int PlaylistId { get; set; }

        /// <summary>
        /// A plain int with no enumeration, so this class enforces no range on it.
        /// </summary>
        public int ScheduleType { get; set; }

        public bool On { get; set; }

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

        public ScheduleState ScheduleStatus { get; set; }

        #region Navigation properties
        [DatabaseIgnore]
        public virtual Playlist Playlist { get; set; }

        [DatabaseIgnore]
        public virtual Monitor Monitor { get; set; }
        #endregion

        #region Schedules logic validation
        /// <summary>
        /// Builds the list in System.DayOfWeek numbering, Sunday 0 to Saturday 6, always in
        /// ascending order; with Monday and Friday set it returns [1, 5], and with no flags set it
        /// returns an empty list.
        /// </summary>
        public List<int> GetDaysOfWeek()
        {
            var weekDays = new List<int>();

            if (Sunday)
            {
                weekDays.Add((int)System.DayOfWeek.Sunday);
            }

            if (Monday)
            {
                weekDays.Add((int)System.DayOfWeek.Monday);
            }

            if (Tuesday)
            {
                weekDays.Add((int)System.DayOfWeek.Tuesday);
            }

            if (Wednesday)
            {
                weekDays.Add((int)System.DayOfWeek.Wednesday);
            }

            if (Thursday)
            {
                weekDays.Add((int)System.DayOfWeek.Thursday);
            }

            if (Friday)
            {
                weekDays.Add((int)System.DayOfWeek.Friday);
            }

            if (Saturday)
            {
                weekDays.Add((int)System.DayOfWeek.Saturday);
            }

            return weekDays;
        }

        /// <summary>
        /// True when both schedules share at least one weekday flag; times and dates are not
        /// compared.
        /// </summary>
        public bool IsDaysOfWeekOverlapsWith(Schedule other)
        {
            var isOverlaps = (Monday && other.Monday) ||
                             (Tuesday && other.Tuesday) ||
                             (Wednesday && other.Wednesday) ||
                             (Thursday && other.Thursday) ||
                             (Friday && other.Friday) ||
                             (Saturday && other.Saturday) ||
                             (Sunday && other.Sunday);

            return isOverlaps;
        }

        /// <summary>
        /// Tests whether the two time-of-day windows intersect, treating windows that only touch as
        /// separate. Example: this runs 10:00-12:00 and the other 12:00-14:00, so the other's start
        /// becomes 12:00:00.001; 12:00:00.001 &lt;= 12:00 fails, and the result is false. A null
        /// time on either side makes the comparisons false.
        /// </summary>
        public bool IsTimeOverlapsWith(Schedule other)
        {
            bool isOverlaps = false;
            var isStartTimEqualsOtherStarteTime = EndTime == other.StartTime;
            var isEndTimEqualsOtherEndTime = other.EndTime == StartTime;

            // The 1 ms shifts are written into other and are not undone, so the caller's object
            // keeps the adjusted StartTime or EndTime.
            if (isStartTimEqualsOtherStarteTime)
            {
                other.StartTime = other.StartTime?.Add(TimeSpan.FromMilliseconds(1));
            }

            if (isEndTimEqualsOtherEndTime)
            {
                other.EndTime = other.EndTime?.Add(TimeSpan.FromMilliseconds(-1));
            }

            if (StartTime != null && EndTime != null)
            {
                // An inclusive interval test: two windows meet when each starts no later than the
                // other ends.
                var isTimeOverlaps = StartTime <= other.EndTime && other.StartTime <= EndTime;

                if (isTimeOverlaps)
                {
                    isOverlaps =  true;
                }
            }

            return isOverlaps;
        }

        /// <summary>
        /// An inclusive test on the date ranges alone, so ranges that share an end day overlap; if
        /// any of the four dates is null, the result is false rather than an exception.
        /// </summary>
        public bool IsDateOverlapsWith(Schedule other)
        {
            bool isOverlaps = false;

            if (StartDate != null && EndDate != null && other.StartDate != null && other.EndDate != null)
            {
                var isTimeOverlaps = StartDate <= other.EndDate && other.StartDate <= EndDate;

                if (isTimeOverlaps)
                {
                    isOverlaps = true;
                }
            }

            return isOverlaps;
        }

        /// <summary>
        /// Joins each date with its time of day into full moments and runs the same inclusive test,
        /// so a schedule that ends exactly when the other starts counts as a clash, unlike in
        /// IsTimeOverlapsWith. Example: this ends at 18:00 on the day the other begins at 18:00, so
        /// fullEndDateTime equals otherFullStartDateTime and the result is true. Dates are checked
        /// before times, so a schedule missing both gets the date message.
        /// </summary>
        public bool IsByDateScheduleOverlapsWith(Schedule other)
        {
            if (!StartDate.HasValue || !EndDate.HasValue || !other.StartDate.HasValue || !other.EndDate.HasValue)
            {
                throw new ArgumentException(ScheduleValidatorMessagesConstants.StartAndEndDateNotSpecified);
            }

            if (!StartTime.HasValue || !EndTime.HasValue || !other.StartTime.HasValue || !other.EndTime.HasValue)
            {
                throw new ArgumentException(ScheduleValidatorMessagesConstants.StartAndEndTimeNotSpecified);
            }

            // Adding a TimeSpan to a DateTime adds to the time already in the date, so if a date
            // holds a time of day, the two add up.
            var fullStartDateTime = StartDate.Value + StartTime.Value;
            var fullEndDateTime = EndDate.Value + EndTime.Value;
            var otherFullStartDateTime = other.StartDate.Value + other.StartTime.Value;
            var otherFullEndDateTime = other.EndDate.Value + other.EndTime.Value;

            return fullStartDateTime <= otherFullEndDateTime && otherFullStartDateTime <= fullEndDateTime;
        }

        /// <summary>
        /// Asks whether any weekday flagged on this schedule falls inside the other's date range;
        /// the other must have both dates, or the helper throws. A range of seven days or more
        /// contains every weekday, so any set flag then gives true.
        /// </summary>
        public bool IsDaysOfWeekOverlapsToDateOf(Schedule other)
        {
            bool isOverlaps = false;

            foreach (var dayOfWeek in other.GetDaysOfWeekBetweenStartAndEndDates())
            {
                if ((dayOfWeek == System.DayOfWeek.Monday && Monday) ||
                    (dayOfWeek == System.DayOfWeek.Tuesday && Tuesday) ||
                    (dayOfWeek == System.DayOfWeek.Wednesday && Wednesday) ||
                    (dayOfWeek == System.DayOfWeek.Thursday && Thursday) ||
                    (dayOfWeek == System.DayOfWeek.Friday && Friday) ||
                    (dayOfWeek == System.DayOfWeek.Saturday && Saturday) ||
                    (dayOfWeek == System.DayOfWeek.Sunday && Sunday))
                {
                    isOverlaps = true;
                    break;
                }
            }

            return isOverlaps;
        }

        /// <summary>
        /// Walks day by day from StartDate to EndDate inclusive and returns each weekday once; if
        /// StartDate is after EndDate, the loop never runs and the result is empty. The loop visits
        /// every day of the range, though at most seven distinct values come back.
        /// </summary>
        private IEnumerable<System.DayOfWeek> GetDaysOfWeekBetweenStartAndEndDates()
        {
            if (!StartDate.HasValue || !EndDate.HasValue)
            {
                throw new ArgumentException(ScheduleValidatorMessagesConstants.StartAndEndDateNotSpecified);
            }

            var daysOfWeekBetweenDateRange = new List<System.DayOfWeek>();

            for (var currentDay = StartDate.Value; currentDay <= EndDate.Value; currentDay = currentDay.AddDays(1))
            {
                daysOfWeekBetweenDateRange.Add(currentDay.DayOfWeek);
            }

            return daysOfWeekBetweenDateRange.Distinct();
        }
        #endregion
    }
}
