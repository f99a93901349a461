/*
 * Machine schedule repeat kinds: Simple (0, the default), Daily and Monthly.
 */
namespace Zenlelin.Domain.Core.Enumerations.ScheduleEnums
{
    public enum MachineScheduleType
    {
       Simple = 0,
       Daily =1,
       Monthly = 2
    }
}
