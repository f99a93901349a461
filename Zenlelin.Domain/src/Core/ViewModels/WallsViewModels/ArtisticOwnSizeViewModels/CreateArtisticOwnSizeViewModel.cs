/*
 * Input holding a width and a height. Required on these ints is met by any value, including 0.
 */
namespace Zenlelin.Domain.Core.ViewModels.WallsViewModels.ArtisticOwnSizeViewModels
{
    using System.ComponentModel.DataAnnotations;

    public class CreateArtisticOwnSizeViewModel
    {
        [Required]
        public int Width { get; set; }

        [Required]
        public int Height { get; set; }
    }
}
