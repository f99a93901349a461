/*
 * Input for locked coordinates: a top and a left point, both required doubles, where 0 also
 * satisfies Required.
 */
namespace Zenlelin.Domain.Core.ViewModels.WallsViewModels.LockedCoordinatesViewModels
{
    using System.ComponentModel.DataAnnotations;

    public class CreateLockedCoordinatesViewModel
    {
        [Required]
        public double TopPoint { get; set; }

        [Required]
        public double LeftPoint { get; set; }
    }
}
