/*
 * Holds one monitor tag view model together with the monitor entities grouped under that tag.
 */
using System.Collections.Generic;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.ViewModels.MonitorTagViewModels;

namespace Zenlelin.Domain.Core.ViewModels.MonitorViewModels
{
    public class MonitorsGroupedByTagsViewModel
    {
        public MonitorTagViewModel MonitorTagViewModel { get; set; }
        /// <summary>
        /// Starts as null, because no default sequence is assigned.
        /// </summary>
        public IEnumerable<Monitor> Monitors { get; set; }
    }
}
