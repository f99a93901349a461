/*
 * Describes a device keyed by its physical address: title, version, owner, host name, IP address,
 * Android flag and mode, rotation mode, last-seen time and optional category. Launcher, Monitor
 * and the user relation classes refer to a machine through this PhysicalAddress string.
 */
using System;
using System.Collections.Generic;

using Zenlelin.Domain.Core.Common.Attributes;
using Zenlelin.Domain.Core.Enumerations;

namespace Zenlelin.Domain.Core.Entities
{
    public class Machine
    {
        public string PhysicalAddress { get; set; }

        public string Title { get; set; }

        public string Version { get; set; }

        public string UserId { get; set; }

        public string HostName { get; set; }

        public string IpAddress { get; set; }

        public bool IsAndroid { get; set; }

        /// <summary>
        /// Defaults to true for new instances.
        /// </summary>
        public bool ShowPrimaryScreen { get; set; } = true;

        public DateTime? LastSeen { get; set; }

        public ScreenRotationMode RotationMode { get; set; }

        public AndroidMode AndroidMode { get; set; }

        public int? CategoryId { get; set; }

        /// <summary>
        /// SnapshotInterval and Monitors carry DatabaseIgnore; Monitors starts null.
        /// </summary>
        [DatabaseIgnore]
        public int SnapshotInterval { get; set; }

        [DatabaseIgnore]
        public virtual List<Monitor> Monitors { get; set; }
    }
}
