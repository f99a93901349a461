using System.Collections.Generic;

namespace Zenlelin.Domain.Core.ViewModels.MonitorViewModels
{
    /// <summary>
    /// Monitors of one machine whose snapshots go back to their usual size.
    /// </summary>
    public class ResetMonitorImageResolutionViewModel
    {
        public string MachinePhysicalAddress { get; set; }

        public IEnumerable<string> MonitorHandlers { get; set; }
    }
}
