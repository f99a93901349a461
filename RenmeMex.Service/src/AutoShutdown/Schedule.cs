using Zenlelin.Domain.Core.Entities;

namespace RenmeMex.Service.AutoShutdown
{
    /// <summary>
    /// The machine schedule as it is kept in the schedules file.
    /// </summary>
    public class Schedule : MachineSchedule
    {
        /// <summary>
        /// The physical address of the machine the schedule was written for.
        /// </summary>
        public string PhysicalAddress { get; set; }

        /// <summary>
        /// Whether the schedule has last turned the displays off.
        /// </summary>
        public bool IsDisplaysStateOff { get; set; }
    }
}
