/*
 * Narrows a user-to-machine pairing to one monitor by adding its handler.
 */
namespace Zenlelin.Domain.Core.Entities
{
    public class UserMonitorRelation : UserMachineRelation
    {
        public string MonitorHandler { get; set; }
    }
}
