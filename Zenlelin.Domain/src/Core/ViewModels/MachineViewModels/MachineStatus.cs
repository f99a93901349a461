using System;
using System.Collections.Generic;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.Enumerations;

namespace Zenlelin.Domain.Core.ViewModels.MachineViewModels
{
    /// <summary>
    /// A machine as listed for the web, with whether it is active now.
    /// </summary>
    public class MachineStatus
    {
        public string PhysicalAddress { get; set; }

        public string Title { get; set; }

        public string Version { get; set; }

        public string HostName { get; set; }

        public string IpAddress { get; set; }

        public bool IsAndroid { get; set; }

        /// <summary>
        /// These are enum values, so they always hold a value, even when IsAndroid is false.
        /// </summary>
        public AndroidMode AndroidMode { get; set; }

        public ScreenRotationMode RotationMode { get; set; }

        public int? CategoryId { get; set; }

        public MachineStatusEnum Status { get; set; }

        /// <summary>
        /// A null LastSeen means no time is recorded.
        /// </summary>
        public DateTime? LastSeen { get; set; }

        public List<Monitor> Monitors { get; set; }
    }
}
