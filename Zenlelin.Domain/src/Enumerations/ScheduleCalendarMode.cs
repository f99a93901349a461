/*
 * Calendar spans day, week and month, numbered from 1; 0 matches no member.
 */
namespace Zenlelin.Domain.Enumerations
{
    public enum ScheduleCalendarMode
    {
        Day = 1,
        Week = 2,
        Month = 3
    }
}
