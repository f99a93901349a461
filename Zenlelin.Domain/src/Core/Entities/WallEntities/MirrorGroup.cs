/*
 * An adjusted monitor group with no members beyond those of AdjustedMonitorsGroups.
 */
namespace Zenlelin.Domain.Core.Entities.WallEntities
{
    public class MirrorGroup : AdjustedMonitorsGroups
    {

    }
}
