/*
 * Timer kinds; None at 0 is the default, then Clock and Countdown.
 */
namespace Zenlelin.Domain.Core.Enumerations
{
    public enum TimerType
    {
        None = 0,
        Clock = 1,
        Countdown = 2
    }
}
