/*
 * Request to share one monitor tag with one user.
 */
namespace Zenlelin.Domain.Core.ViewModels.MonitorTagViewModels
{
    using System.ComponentModel.DataAnnotations;

    public class ShareMonitorTagViewModel
    {
        [Required]
        public int MonitorTagId { get; set; }

        /// <summary>
        /// Required rejects null, empty and whitespace-only ids.
        /// </summary>
        [Required]
        public string UserId { get; set; }
    }
}
