/*
 * Six content states, from Waiting (0, the default) to Stopped (5).
 */
namespace Zenlelin.Domain.Core.Enumerations
{
    public enum ScreenContentStatus
    {
        Waiting = 0,
        Pending = 1,
        Playing = 2,
        Uploading = 3,
        Running = 4,
        Stopped = 5
    }
}
