/*
 * Adds no members. It is a CreateMonitorGroupViewModel under its own type name.
 */
namespace Zenlelin.Domain.Core.ViewModels.WallsViewModels.ExtendedGroupViewModels
{
    using AbstractGroupViewModels;

    public class CreateExtendedGroupViewModel : CreateMonitorGroupViewModel
    {
    }
}
