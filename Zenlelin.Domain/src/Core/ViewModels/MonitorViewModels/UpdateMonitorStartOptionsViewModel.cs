using Zenlelin.Domain.Core.Enumerations;

namespace Zenlelin.Domain.Core.ViewModels.MonitorViewModels
{
    public class UpdateMonitorStartOptionsViewModel
    {
        /// <summary>
        /// The address and handler together pick one monitor, as MonitorKey does.
        /// </summary>
        public string MachinePhysicalAddress { get; set; }

        public string MonitorHandler { get; set; }

        public StartOptions StartOptions { get; set; }
    }
}
