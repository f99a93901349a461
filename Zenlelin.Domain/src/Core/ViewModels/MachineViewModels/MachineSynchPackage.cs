using System;
using System.Collections.Generic;
using Zenlelin.Domain.Core.Entities;

namespace Zenlelin.Domain.Core.ViewModels.MachineViewModels
{
    /// <summary>
    /// What the server holds for one machine: its schedules and its monitors, as the agent stores
    /// them locally.
    /// </summary>
    public class MachineSynchPackage
    {
        public string MachinePhysicalAddress { get; set; }

        public DateTime LastUpdated { get; set; }

        public List<Schedule> ActiveSchedules { get; set; }

        public List<Monitor> MonitorProfiles { get; set; }
    }
}
