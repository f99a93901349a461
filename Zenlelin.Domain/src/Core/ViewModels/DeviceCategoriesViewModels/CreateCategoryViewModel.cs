namespace Zenlelin.Domain.Core.ViewModels.DeviceCategoriesViewModels
{
    public class CreateCategoryViewModel
    {
        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Color is free text; no format is enforced here.
        /// </summary>
        public string Color { get; set; }
    }
}
