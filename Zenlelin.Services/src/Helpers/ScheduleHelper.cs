/*
 * Decides whether a schedule is active at the current local time by combining its weekday list,
 * date range, daily-marker year and time window.
 */
namespace Zenlelin.Services.Helpers
{
    using System;
    using System.Linq;

    using Zenlelin.Domain.Core.Constants.Web;
    using Zenlelin.Domain.Core.Entities;
    using Zenlelin.Domain.Core.Enumerations;

    public static class ScheduleHelper
    {
        public static bool IsSecheduleStarted(Schedule target)
        {
            bool boolToReturn;
            try
            {
                var now = DateTime.Now;
                var daysOfweek = target.GetDaysOfWeek();

                // All-day schedules check only days or dates; otherwise the time of day must also
                // fall between StartTime and EndTime, both ends inclusive.
                if (target.AllDay)
                {
                    if (daysOfweek.Any())
                    {
                        // Weekday numbers follow DayOfWeek, where Sunday is 0 and Saturday is 6.
                        boolToReturn = daysOfweek.Contains((int)now.DayOfWeek);
                    }
                    else if (target.StartDate != null && target.StartDate.Value.Year == WebConstants.DefaultYearIfScheduleIsDaily)
                    {
                        // A start date whose year equals DefaultYearIfScheduleIsDaily is treated
                        // as active on every date.
                        boolToReturn = true;
                    }
                    else
                    {
                        // Lifted comparisons with a null StartDate or EndDate give false.
                        boolToReturn = now.Date >= target.StartDate && now.Date <= target.EndDate;
                    }
                }
                else
                {
                    // Times are compared within one day, so a window whose start is later than its
                    // end matches no time of day, and a null StartTime or EndTime gives false.
                    var higherEqualFirstCondition = now.TimeOfDay >= target.StartTime && now.TimeOfDay <= target.EndTime;
                    if (daysOfweek.Any())
                    {
                        boolToReturn = daysOfweek.Contains((int)now.DayOfWeek) && higherEqualFirstCondition;
                    }
                    else if (target.StartDate != null && target.StartDate.Value.Year == WebConstants.DefaultYearIfScheduleIsDaily)
                    {
                        boolToReturn = higherEqualFirstCondition;
                    }
                    else
                    {
                        boolToReturn = now.Date >= target.StartDate && now.Date <= target.EndDate && higherEqualFirstCondition;
                    }
                }
            }
            catch
            {
                // Any exception, such as one from GetDaysOfWeek, reports the schedule as not
                // started.
                boolToReturn = false;
            }

            return boolToReturn;
        }
    }
}
