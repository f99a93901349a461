/*
 * Request input that pairs monitor keys with a calendar mode, both marked required.
 */
using System.ComponentModel.DataAnnotations;
using Zenlelin.Domain.Core.Common.MonitorKey;
using Zenlelin.Domain.Core.Enumerations;

namespace Zenlelin.Domain.Core.ViewModels.ScheduleViewModels
{
    public class ScheduleRequestParameters
    {
        /// <summary>
        /// An empty array still passes Required, which fails only on null.
        /// </summary>
        [Required]
        public MonitorKey[] MonitorKeys { get; set; }

        [Required]
        public ScheduleCalendarMode ScheduleCalendarMode { get; set; }
    }
}
