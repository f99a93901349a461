/*
 * Input for creating a monitor tag, with an optional description and color and the sharing
 * settings.
 */
namespace Zenlelin.Domain.Core.ViewModels.MonitorTagViewModels
{
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;

    public class CreateMonitorTagViewModel
    {
        [Required]
        [MaxLength(255)]
        public string Title { get; set; }

        /// <summary>
        /// MaxLength counts characters and lets null through, so Description and Color may be left
        /// out.
        /// </summary>
        [MaxLength(255)]
        public string Description { get; set; }

        [MaxLength(7)]
        public string Color { get; set; }

        [Required]
        public bool IsShared { get; set; }

        public bool IsSharedWithAllUsers { get; set; }

        /// <summary>
        /// Defaults to an empty list, so an instance built without this value has no access ids
        /// rather than null.
        /// </summary>
        public IEnumerable<string> UsersWhoHaveAccessIds { get; set; } = new List<string>();
    }
}
