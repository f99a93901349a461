/*
 * Calendar view spans Day, Week, Month numbered 1 to 3; zero matches none.
 */
namespace Zenlelin.Domain.Core.Enumerations
{
    public enum ScheduleCalendarMode
    {
        Day = 1,

        Week = 2,

        Month = 3
    }
}
