/*
 * Identifies a monitor by machine address and handler, both marked required by data annotations.
 */
using System.ComponentModel.DataAnnotations;
using Zenlelin.Domain.Core.Entities;

namespace Zenlelin.Domain.Core.ViewModels.MonitorViewModels
{
    public class UpdateMonitorProfileViewModel
    {
        /// <summary>
        /// The annotations accept 10 to 12 characters, so an 11-character value passes and a
        /// 13-character one fails.
        /// </summary>
        [Required]
        [MinLength(10)]
        [MaxLength(12)]
        public string MachinePhysicalAddress { get; set; }

        [Required]
        public string MonitorHandler { get; set; }
        public bool PlaylistAssignedSuccessfully { get; set; }
    }
}
