/*
 * Machine status from Offline (0, the default) through Online to Playing (2).
 */
namespace Zenlelin.Domain.Core.Enumerations
{
    public enum MachineStatusEnum
    {
        Offline = 0,

        Online = 1,

        Playing = 2
    }
}
