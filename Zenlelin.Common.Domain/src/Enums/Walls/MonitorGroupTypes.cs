/*
 * Values start at 1, so a default zero matches no member.
 */
namespace Zenlelin.Common.Domain.Enums.Walls
{
    public enum MonitorGroupTypes
    {

        Extended = 1,

        Mirror = 2,

        Wall = 3,
    }
}
