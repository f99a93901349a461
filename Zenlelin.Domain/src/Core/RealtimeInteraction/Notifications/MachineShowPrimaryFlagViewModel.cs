using System.Collections.Generic;

namespace Zenlelin.Domain.Core.RealtimeInteraction.Notifications
{
    /// <summary>
    /// Applies one ShowPrimary value to every listed machine at once.
    /// </summary>
    public class MachineShowPrimaryFlagViewModel
    {
        public List<string> MachinePhysicalAddresses { get; set; }

        public bool ShowPrimary { get; set; }
    }
}
