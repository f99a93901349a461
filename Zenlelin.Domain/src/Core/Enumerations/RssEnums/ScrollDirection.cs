/*
 * Scroll direction, with RightToLeft at 0 as the default value of the type.
 */
namespace Zenlelin.Domain.Core.Enumerations.RssEnums
{
    public enum ScrollDirection
    {
        RightToLeft = 0,
        LeftToRight = 1
    }
}
