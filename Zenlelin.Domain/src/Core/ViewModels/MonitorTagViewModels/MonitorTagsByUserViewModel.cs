/*
 * Pairs one user with the monitor tags they own and those shared with them, held as entity
 * objects.
 */
namespace Zenlelin.Domain.Core.ViewModels.MonitorTagViewModels
{
    using AccountViewModels.UserModels;
    using Entities;
    using System.Collections.Generic;

    public class MonitorTagsByUserViewModel
    {
        public GeneralUserInfoViewModel User { get; set; }

        /// <summary>
        /// Neither collection has an initializer, so both stay null until set.
        /// </summary>
        public IEnumerable<MonitorTag> OwnedMonitorTags { get; set; }

        public IEnumerable<MonitorTag> SharedMonitorTags { get; set; }
    }
}
