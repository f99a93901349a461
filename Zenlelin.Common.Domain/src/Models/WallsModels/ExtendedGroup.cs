/*
 * Monitor group with nothing beyond MonitorGroup, and no title or resolution.
 */
namespace Zenlelin.Common.Domain.Models.WallsModels
{
    public class ExtendedGroup : MonitorGroup
    {
    }
}
