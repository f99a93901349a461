/*
 * Adds no members. It is a MonitorGroupViewModel under its own type name.
 */
namespace Zenlelin.Domain.Core.ViewModels.WallsViewModels.ExtendedGroupViewModels
{
    using AbstractGroupViewModels;

    public class ExtendedGroupViewModel : MonitorGroupViewModel
    {
    }
}
