/*
 * Request input of monitor keys and a single date, both marked required.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Zenlelin.Domain.Core.Common.MonitorKey;

namespace Zenlelin.Domain.Core.ViewModels.ScheduleViewModels
{
    public class TimelineRequestParameters
    {
        /// <summary>
        /// An empty array passes Required, which fails only on null.
        /// </summary>
        [Required]
        public MonitorKey[] MonitorKeys { get; set; }

        [Required]
        public DateTime Date { get; set; }
    }
}
