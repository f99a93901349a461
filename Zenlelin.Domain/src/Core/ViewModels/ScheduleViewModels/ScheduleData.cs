/*
 * Adds a single physical address string to the inherited MachineSchedule fields.
 */
using Zenlelin.Domain.Core.Entities;

namespace Zenlelin.Domain.Core.ViewModels.ScheduleViewModels
{
    public class ScheduleData : MachineSchedule
    {
        public string PhysicalAddress { get; set; }
    }
}
