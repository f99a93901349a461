namespace Zenlelin.Domain.Core.ViewModels.DeviceCategoriesViewModels
{
    /// <summary>
    /// A named, coloured group of machines that users are given access to as a whole.
    /// </summary>
    public class DeviceCategory
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string Color { get; set; }
    }
}
