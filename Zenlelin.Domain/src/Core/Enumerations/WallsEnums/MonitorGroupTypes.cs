/*
 * Monitor grouping kinds Extended, Mirror, Wall numbered 1 to 3; zero matches none.
 */
namespace Zenlelin.Domain.Core.Enumerations.WallsEnums
{
    public enum MonitorGroupTypes
    {
        Extended = 1,
        Mirror = 2,
        Wall = 3
    }
}
