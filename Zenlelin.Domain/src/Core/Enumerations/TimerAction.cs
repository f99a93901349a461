/*
 * Timer commands Start, Pause, Restart numbered from 1; zero matches none.
 */
namespace Zenlelin.Domain.Core.Enumerations
{
    public enum TimerAction
    {
        Start = 1,
        Pause = 2,
        Restart = 3
    }
}
