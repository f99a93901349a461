/*
 * Age limits from Unlimited (0, the default) through thirteen fixed spans, ten minutes up to
 * ninety days, numbered 1 to 13 in ascending length.
 */
namespace Zenlelin.Domain.Core.Enumerations.RssEnums
{
    public enum MaxAge
    {
        Unlimited = 0,
        TenMin = 1,
        ThirtyMin = 2,
        OneHour = 3,
        EightHours = 4,
        OneDay = 5,
        TwoDays = 6,
        ThreeDays = 7,
        FiveDays = 8,
        SevenDays = 9,
        FourteenDays = 10,
        ThirtyDyas = 11,
        SixtyDays = 12,
        NinetyDays = 13
    }
}
