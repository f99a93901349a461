/*
 * An adjusted monitor group that adds nothing beyond AdjustedMonitorsGroup.
 */
namespace Zenlelin.Common.Domain.Models.WallsModels
{
    public class MirrorGroup : AdjustedMonitorsGroup
    {
    }
}
