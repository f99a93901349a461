/*
 * Pairs a machine's physical address with a monitor handler string.
 */
namespace Zenlelin.Domain.Core.Entities
{
    public class MachineMonitorsRelation
    {
        public string MachinePhysicalAddress { get; set; }
        public string MonitorHandler { get; set; }
    }
}
