/*
 * Clock display format: twelve-hour at 0, the default, and twenty-four-hour at 1.
 */
namespace Zenlelin.Domain.Core.Enumerations.RssEnums
{
    public enum ClockFormat
    {
        TwelveHour = 0,
        TwentyFourHour = 1
    }
}
