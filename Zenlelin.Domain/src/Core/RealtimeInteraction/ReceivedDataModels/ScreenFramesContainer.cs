using System.Collections.Generic;

namespace Zenlelin.Domain.Core.RealtimeInteraction.ReceivedDataModels
{
    /// <summary>
    /// Groups every screen of one machine under a single physical address and name.
    /// </summary>
    public class ScreenFramesContainer
    {
        /// <summary>
        /// Has no initializer, so a report with no screens may arrive with this left null.
        /// </summary>
        public List<ClientScreen> Screens { get; set; }
        public string MachinePhysicalAddress { get; set; }
        public string MachineName { get; set; }
    }
}
