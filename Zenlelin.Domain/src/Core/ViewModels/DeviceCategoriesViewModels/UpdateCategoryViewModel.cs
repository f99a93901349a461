namespace Zenlelin.Domain.Core.ViewModels.DeviceCategoriesViewModels
{
    /// <summary>
    /// Inherits Name, Description and Color and adds only the Id of the category to change.
    /// </summary>
    public class UpdateCategoryViewModel : CreateCategoryViewModel
    {
        public int Id { get; set; }
    }
}
