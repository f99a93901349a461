/*
 * Links a user to a monitor tag by id, with User and MonitorTag navigation properties marked
 * DatabaseIgnore.
 */
using Zenlelin.Domain.Core.Common.Attributes;

namespace Zenlelin.Domain.Core.Entities
{
    public class UserMonitorTagRelation
    {
        public string UserId { get; set; }

        public int MonitorTagId { get; set; }

        [DatabaseIgnore]
        public virtual ApplicationUser User { get; set; }

        [DatabaseIgnore]
        public virtual MonitorTag MonitorTag { get; set; }
    }
}
