/*
 * Request to assign one monitor tag to a set of monitors.
 */
namespace Zenlelin.Domain.Core.ViewModels.MonitorTagViewModels
{
    using Common.MonitorKey;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;

    public class AssignMonitorTagViewModel
    {
        [Required]
        public int MonitorTagId { get; set; }

        /// <summary>
        /// Required rejects a null collection, but an empty one passes.
        /// </summary>
        [Required]
        public IEnumerable<MonitorKey> MonitorKeys { get; set; }
    }
}
