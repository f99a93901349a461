/*
 * Read model of a preset, mirroring the create input with a string Id and an IsUpdated flag.
 */
namespace Zenlelin.Domain.Core.ViewModels.WallsViewModels.PresetViewModels
{
    using ExtendedGroupViewModels;
    using MirrorGroupViewModels;
    using System.Collections.Generic;
    using WallViewModels;

    public class PresetViewModel
    {
        public string Id { get; set; }

        public string Title { get; set; }

        public string MachinePhysicalAddress { get; set; }

        public double Quality { get; set; }

        /// <summary>
        /// IsUpdated starts as true, so a new instance, or one deserialized without this field,
        /// reports true.
        /// </summary>
        public bool IsUpdated { get; set; } = true;

        public ExtendedGroupViewModel ExtendedGroup { get; set; }

        public IEnumerable<WallViewModel> Walls { get; set; }

        public IEnumerable<MirrorGroupViewModel> MirrorGroups { get; set; }
    }
}
