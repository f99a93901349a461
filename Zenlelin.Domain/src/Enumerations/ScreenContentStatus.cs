/*
 * Content state of a screen: 0 Waiting, 1 Pending, 2 Playing.
 */
namespace Zenlelin.Domain.Enumerations
{
    public enum ScreenContentStatus
    {
        Waiting = 0,
        Pending = 1,
        Playing = 2
    }
}
