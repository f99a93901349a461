using Zenlelin.Domain.Common;
using System.Collections.Generic;

namespace Zenlelin.Domain.Entities
{    
    /// <summary>
    /// An application launcher that belongs to one machine through MachinePhysicalAddress.
    /// </summary>
    public class Launcher
    {
        public int Id { get; set; }
        public int CompanyId { get; set; }
        public string LauncherTitle { get; set; }

        /// <summary>
        /// The Physical Address of the machine that the current launcher will inject itself into.
        /// The (Many Launchers to One Machine) relation will be modeled through this field.
        /// </summary>
        public string MachinePhysicalAddress { get; set; }

        /// <summary>
        /// Run in Full Screen mode or not
        /// </summary>
        public bool IsFullScreen { get; set; }

        /// <summary>
        /// (Disabled, Enabled)
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// The owner of the current launcher object
        /// </summary>
        public string UserId { get; set; }
        /// <summary>
        /// The executable file of the launcher
        /// </summary>
        [DatabaseIgnore]
        public string ExecutableName { get; set; }

        /// <summary>
        /// Stored with the launcher, while ExecutableName and FullScreenParameters are marked
        /// DatabaseIgnore.
        /// </summary>
        public string BootParameters { get; set; }

        [DatabaseIgnore]
        public string FullScreenParameters { get; set; }

        /// <summary>
        /// Enable/Disable Watchdog function for this launcher
        /// </summary>
        public bool EnableAppWatchdog { get; set; }

        /// <summary>
        /// If these values are not provided, the DB read operator should set it. 
        /// (So don't override this statement).
        /// </summary>
        [DatabaseIgnore]
        public virtual Machine Machine { get; set; }

        /// <summary>
        /// Marked DatabaseIgnore, so the paths must be loaded separately, from the LauncherPath
        /// rows with this LauncherId.
        /// </summary>
        [DatabaseIgnore]
        public virtual List<LauncherPath> Paths { get; set; }
    } 
}
