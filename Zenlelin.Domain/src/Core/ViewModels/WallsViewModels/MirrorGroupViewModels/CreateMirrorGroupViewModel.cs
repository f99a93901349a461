/*
 * Adds no members. It is a CreateAdjustedMonitorsGroupViewModel under its own type name.
 */
namespace Zenlelin.Domain.Core.ViewModels.WallsViewModels.MirrorGroupViewModels
{
    using AbstractGroupViewModels;

    public class CreateMirrorGroupViewModel : CreateAdjustedMonitorsGroupViewModel
    {

    }
}
