/*
 * Which side the clock sits on; Left is 0 and so the default.
 */
namespace Zenlelin.Domain.Core.Enumerations.RssEnums
{
    public enum ClockPosition
    {
        Left = 0,
        Right = 1
    }
}
