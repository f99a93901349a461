/*
 * Requires a machine physical address, while the monitor handler may be left null.
 */
using System.ComponentModel.DataAnnotations;

namespace Zenlelin.Domain.Core.ViewModels.PlaylistViewModels
{
    public class CleanViewModel
    {
        [Required]
        public string MachinePhysicalAddress { get; set; }
        public string MonitorHandler { get; set; }
    }
}
