using System.Collections.Generic;
using Zenlelin.Domain.Common;

namespace Zenlelin.Domain.Entities
{    
    /// <summary>
    /// A machine, identified by its physical address.
    /// </summary>
    public class Machine
    {        
        /// <summary>
        /// Serves as the key that monitors, launchers and playlists use to point to this machine.
        /// </summary>
        public string PhysicalAddress { get; set; }

        /// <summary>
        /// Machine title
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Agent Application Version
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Describes whether the client application should display the primary monitor 
        /// or not. If this value is set to false, a collection of launchers will be shown.
        /// </summary>
        public bool ShowPrimaryScreen { get; set; } = true;

        /// <summary>
        /// The owner of the current machine object
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// A collection of Monitor instances with any length from (1 to Unlimited)
        /// and representing the monitors that are connected to the desired machine
        /// </summary>
        [DatabaseIgnore]
        public virtual List<Monitor> Monitors { get; set; }
    }
}
