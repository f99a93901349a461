using Zenlelin.Domain.Core.RealtimeInteraction.Notifications;
using System;
using System.Collections.Generic;

namespace Zenlelin.Domain.Core.RealtimeInteraction.LocalDataModels
{
    /// <summary>
    /// Launchers known to one machine, keyed by physical address.
    /// </summary>
    public class LocalData
    {
        public string PhysicalAddress { get; set; }
        /// <summary>
        /// Starts as an empty list, so code may add to it without a null check, unless a caller
        /// sets it to null.
        /// </summary>
        public List<LocalLauncherViewModel> LocalLaunchers { get; set; } = new List<LocalLauncherViewModel>();        
        public DateTime LastUpdated { get; set; }
    }
}
