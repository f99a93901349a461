/*
 * Request to start a playlist, chosen by id, on one monitor of one machine.
 */
namespace Zenlelin.Domain.Core.ViewModels.MonitorControlViewModels
{
    using System.ComponentModel.DataAnnotations;

    public class StartPlaylistViewModel
    {
        /// <summary>
        /// The address must be 10 to 12 characters long. Length is the only format check.
        /// </summary>
        [Required]
        [MinLength(10)]
        [MaxLength(12)]
        public string MachinePhysicalAddress { get; set; }

        [Required]
        public string MonitorHandler { get; set; }

        /// <summary>
        /// Required on a plain int is met by any value, including 0.
        /// </summary>
        [Required]
        public int IdPlaylist { get; set; }

        public bool ShouldWaitUntilAssigned { get; set; }
    }
}
