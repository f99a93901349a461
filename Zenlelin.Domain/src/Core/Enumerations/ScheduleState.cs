/*
 * Schedule run states, None at 0 is the default; Interrupted is distinct from Stopped.
 */
namespace Zenlelin.Domain.Core.Enumerations
{
    public enum ScheduleState
    {
        None = 0,
        Started = 1,
        Stopped = 2,
        Interrupted = 3
    }
}
