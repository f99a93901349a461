/*
 * Adds no members. It is an AdjustedMonitorsGroupViewModel under its own type name.
 */
namespace Zenlelin.Domain.Core.ViewModels.WallsViewModels.MirrorGroupViewModels
{
    using AbstractGroupViewModels;

    public class MirrorGroupViewModel : AdjustedMonitorsGroupViewModel
    {
    }
}
