/*
 * A monitor group that adds no members to MonitorGroup.
 */
namespace Zenlelin.Domain.Core.Entities.WallEntities
{
    public class ExtendedGroup : MonitorGroup
    {
        
    }
}
