/*
 * Links a monitor tag id to a monitor handler, with MonitorTag and Monitor navigation properties
 * marked DatabaseIgnore.
 */
using Zenlelin.Domain.Core.Common.Attributes;

namespace Zenlelin.Domain.Core.Entities
{
    public class MonitorTagMonitorRelation
    {
        public int MonitorTagId { get; set; }

        public string MonitorHandler { get; set; }

        [DatabaseIgnore]
        public virtual MonitorTag MonitorTag { get; set; }

        [DatabaseIgnore]
        public virtual Monitor Monitor { get; set; }
    }
}
