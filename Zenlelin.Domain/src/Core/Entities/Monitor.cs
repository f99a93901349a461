/*
 * Describes one display attached to a machine, identified by its MonitorHandler string and linked
 * to the machine through MachinePhysicalAddress. IdAssignedPlaylist is nullable, so a monitor may
 * have no playlist. AssignedPlaylist, Machine and MonitorTags carry DatabaseIgnore. BoundX, BoundY
 * and ScreenUniqueId match the string fields of ActualScreens.
 */
using System.Collections.Generic;

using Zenlelin.Domain.Core.Common.Attributes;
using Zenlelin.Domain.Core.Enumerations;

namespace Zenlelin.Domain.Core.Entities
{
    public class Monitor
    {
        public string MonitorHandler { get; set; }

        public string MonitorTitle { get; set; }

        public int? IdAssignedPlaylist { get; set; }

        public string MachinePhysicalAddress { get; set; }

        public bool IsPrimary { get; set; }

        public StartOptions StartOptions { get; set; }

        public string ScreenUniqueId { get; set; }

        public string DuplicatedDeviceId { get; set; }

        public string DesktopVersion { get; set; }

        public string BoundX { get; set; }

        public string BoundY { get; set; }

        [DatabaseIgnore]
        public virtual Playlist AssignedPlaylist { get; set; }

        [DatabaseIgnore]
        public virtual Machine Machine { get; set; }

        [DatabaseIgnore]
        public virtual IEnumerable<MonitorTag> MonitorTags { get; set; }
    }
}
