/*
 * Input for a locked area given by four edge coordinates.
 */
namespace Zenlelin.Domain.Core.ViewModels.WallsViewModels.LockedAreaViewModels
{
    using System.ComponentModel.DataAnnotations;

    public class CreateLockedAreaViewModel
    {
        /// <summary>
        /// Required on a double is met by 0. This class sets no ordering between opposite edges.
        /// </summary>
        [Required]
        public double TopPoint { get; set; }

        [Required]
        public double LeftPoint { get; set; }


        [Required]
        public double RightPoint { get; set; }

        [Required]
        public double BottomPoint { get; set; }
    }
}
