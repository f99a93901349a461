/*
 * Describes an application launcher owned by a company and a user and tied to a machine through
 * MachinePhysicalAddress, with display text, an image, full-screen and watchdog flags, boot
 * parameters and an ordering position. ExecutableName, FullScreenParameters, Machine, Paths and
 * LauncherFeatures carry DatabaseIgnore; the two lists start null, while LauncherPath and
 * LauncherFeature rows point back through LauncherId.
 */
using System.Collections.Generic;

using Zenlelin.Domain.Core.Common.Attributes;

namespace Zenlelin.Domain.Core.Entities
{
    public class Launcher
    {
        public int Id { get; set; }

        public int CompanyId { get; set; }

        [DatabaseIgnore]
        public string ExecutableName { get; set; }

        [DatabaseIgnore]
        public string FullScreenParameters { get; set; }

        public string LauncherTitle { get; set; }

        public string LauncherDescription { get; set; }

        public string LauncherImage { get; set; }

        public string MachinePhysicalAddress { get; set; }

        public bool IsFullScreen { get; set; }

        public bool IsEnabled { get; set; }

        public string UserId { get; set; }

        public string BootParameters { get; set; }

        public bool EnableAppWatchdog { get; set; }

        /// <summary>
        /// Starts at 0 when not set.
        /// </summary>
        public int Position { get; set; } = 0;

        [DatabaseIgnore]
        public virtual Machine Machine { get; set; }

        [DatabaseIgnore]
        public virtual List<LauncherPath> Paths { get; set; }

        [DatabaseIgnore]
        public virtual List<LauncherFeature> LauncherFeatures { get; set; }
    }
}
