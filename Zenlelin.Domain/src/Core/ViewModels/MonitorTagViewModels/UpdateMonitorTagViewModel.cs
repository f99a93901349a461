/*
 * Input for updating a monitor tag by Id. It has the create model's validated fields plus Material
 * and Cell, which carry no validation.
 */
namespace Zenlelin.Domain.Core.ViewModels.MonitorTagViewModels
{
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;

    public class UpdateMonitorTagViewModel
    {
        [Required]
        public int Id { get; set; }

        [Required]
        [MaxLength(255)]
        public string Title { get; set; }

        [MaxLength(255)]
        public string Description { get; set; }

        [MaxLength(7)]
        public string Color { get; set; }

        /// <summary>
        /// Required on a bool is met by false as well as by true.
        /// </summary>
        [Required]
        public bool IsShared { get; set; }

        public bool IsSharedWithAllUsers { get; set; }

        public string Material { get; set; }

        public string Cell { get; set; }

        /// <summary>
        /// Defaults to an empty list, so an unset value is not null.
        /// </summary>
        public IEnumerable<string> UsersWhoHaveAccessIds { get; set; } = new List<string>();
    }
}
