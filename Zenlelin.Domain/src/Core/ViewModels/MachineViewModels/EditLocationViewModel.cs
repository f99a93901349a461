namespace Zenlelin.Domain.Core.ViewModels.MachineViewModels
{
    /// <summary>
    /// New and previous location name and category of one machine; only what differs is applied.
    /// </summary>
    public class EditLocationViewModel
    {
        public string MachineAddress { get; set; }

        public string LocationName { get; set; }

        public string PreviousLocationName { get; set; }

        public int? CategoryId { get; set; }

        public int? PreviousCategoryId { get; set; }
    }
}
