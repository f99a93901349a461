/*
 * Pairs a user id with a machine's physical address; UserMonitorRelation extends it.
 */
namespace Zenlelin.Domain.Core.Entities
{
    public class UserMachineRelation
    {
        public string UserId { get; set; }

        public string MachinePhysicalAddress { get; set; }
    }
}
