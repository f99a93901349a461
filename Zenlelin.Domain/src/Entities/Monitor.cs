using Zenlelin.Domain.Enumerations;
using Zenlelin.Domain.Common;
namespace Zenlelin.Domain.Entities
{    
    /// <summary>
    /// One monitor on a machine, identified by its handler together with the machine's address.
    /// </summary>
    public class Monitor
    {
        public string MonitorHandler { get; set; }

        public string MonitorTitle { get; set; }

        /// <summary>
        /// Null means no playlist is assigned; AssignedPlaylist is not stored and has to be filled
        /// by the reader.
        /// </summary>
        public int? IdAssignedPlaylist { get; set; }

        public string MachinePhysicalAddress { get; set; }

        /// <summary>
        /// Determines whether the current monitor is the primary monitor in the machine or not
        /// </summary>
        public bool IsPrimary { get; set; }

        /// <summary>
        /// Determines which type of initial content will be shown on the screen once the system starts-up
        /// </summary>
        public StartOptions StartOptions { get; set; }

        /// <remarks>(Since: v1.1.0)</remarks>
        public string ScreenUniqueId { get; set; }

        /// <summary>
        /// If this value is not provided, the DB read operator should set it. 
        /// (So don't override this statement).
        /// </summary>
        [DatabaseIgnore]
        public virtual Playlist AssignedPlaylist { get; set; }

        /// <summary>
        /// If this value is not provided, the DB read operator should set it. 
        /// (So don't override this statement).
        /// </summary>
        [DatabaseIgnore]
        public virtual Machine Machine { get; set; }

    }
}
