namespace Zenlelin.Domain.Core.ViewModels.ScheduleViewModels
{
    /// <summary>
    /// Identifies a monitor to schedule by its handler and, where present, its machine address.
    /// </summary>
    public class MonitorForSheduleModel
    {
        public string MonitorHandler { get; set; }

        /// <summary>
        /// Provided only by OSBase monitor. IP-Pool monitors have no PhysicalAddress property.
        /// </summary>
        public string MachinePhysicalAddress { get; set; }
    }
}
