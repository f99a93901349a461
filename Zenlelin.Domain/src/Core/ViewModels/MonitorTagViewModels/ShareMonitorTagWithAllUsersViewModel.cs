/*
 * Request to share one monitor tag with all users, given only the tag's id.
 */
namespace Zenlelin.Domain.Core.ViewModels.MonitorTagViewModels
{
    using System.ComponentModel.DataAnnotations;

    public class ShareMonitorTagWithAllUsersViewModel
    {
        [Required]
        public int MonitorTagId { get; set; }
    }
}
