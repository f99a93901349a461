/*
 * Five machine actions, from restarts and shutdown to monitor power; Restart is 0.
 */
namespace Zenlelin.Domain.Core.Enumerations.ScheduleEnums
{
   public enum ScheduleActionType
    {
        Restart = 0,
        Shutdown = 1,
        RestartApp = 2,
        MonitorsOn = 3,
        MonitorsOff = 4
    }
}
