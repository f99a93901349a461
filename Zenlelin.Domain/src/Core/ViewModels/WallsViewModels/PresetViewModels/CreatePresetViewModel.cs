/*
 * Input for creating a preset for one machine: a title, a quality value, and the extended group,
 * walls and mirror groups it contains.
 */
namespace Zenlelin.Domain.Core.ViewModels.WallsViewModels.PresetViewModels
{
    using ExtendedGroupViewModels;
    using MirrorGroupViewModels;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using WallViewModels;

    public class CreatePresetViewModel
    {
        [Required]
        [MaxLength(50)]
        public string Title { get; set; }

        /// <summary>
        /// The address must be 10 to 12 characters long, and Title allows up to 50.
        /// </summary>
        [Required]
        [MaxLength(12)]
        [MinLength(10)]
        public string MachinePhysicalAddress { get; set; }

        /// <summary>
        /// Range is inclusive and applies to a double, so 0, 57.5 and 100 pass while 100.1 fails.
        /// </summary>
        [Range(0, 100)]
        public double Quality { get; set; }

        /// <summary>
        /// The nested group and the two collections carry no attributes and may be null.
        /// </summary>
        public CreateExtendedGroupViewModel ExtendedGroup { get; set; }

        public IEnumerable<CreateWallViewModel> Walls { get; set; }

        public IEnumerable<CreateMirrorGroupViewModel> MirrorGroups { get; set; }
    }
}
