namespace Zenlelin.Domain.Core.ViewModels.MachineViewModels
{
    /// <summary>
    /// Progress of an agent update, pushed to the web user who started it.
    /// </summary>
    public class UpdateClientPercentageViewModel
    {
        public string MacAddress { get; set; }

        public int Percentage { get; set; }
    }
}
