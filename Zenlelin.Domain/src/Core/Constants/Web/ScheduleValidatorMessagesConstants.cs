/*
 * Provides the validation texts for schedules; Schedule throws an ArgumentException with
 * StartAndEndDateNotSpecified or StartAndEndTimeNotSpecified when a date-range check lacks its
 * bounds.
 */
namespace Zenlelin.Domain.Core.Constants.Web
{
    public static class ScheduleValidatorMessagesConstants
    {
        public static readonly string StartTimeNotSpecified = "Start time is not specified!";

        public static readonly string EndTimeNotSpecified = "End time is not specified!";

        public static readonly string WeekDayNotSpecified = "Week day is not specified!";

        public static readonly string StartAndEndTimeNotSpecified = "StartTime and EndTime is not specified!";

        public static readonly string StartAndEndDateNotSpecified = "StartDate and EndDate is not specified!";

        public static readonly string StartTimeGreaterThanEndTime = "Start time is greater than end time!";

        /// <summary>
        /// Text for a schedule whose time period clashes with another; the clash tests themselves
        /// are methods on Schedule.
        /// </summary>
        public static readonly string TimePeriodOverlapping = "Unable to add schedule: schedule's time period overlaps to another schedule's time period!";

        public static readonly string ScheduleCanNotBeAssignedToScreen = "There is schedule which works all day on daily basis, so current schedule can`t be assigned to this screen";
    }
}
