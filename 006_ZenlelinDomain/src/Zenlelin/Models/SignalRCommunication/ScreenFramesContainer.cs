using System.Collections.Generic;

namespace Zenlelin.Models.SignalRCommunication
{
    /// <summary>
    /// Groups every screen of one machine under a single MAC address and name.
    /// </summary>
    public class ScreenFramesContainer
    {
        /// <summary>
        /// Has no initializer, so a report with no screens may arrive with this left null.
        /// </summary>
        public List<ClientScreen> Screens { get; set; }
        public string MachineMacAddress { get; set; }
        public string MachineName { get; set; }
    }
}
