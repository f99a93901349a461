/*
 * Update input limited to Title and Path, each optional but capped at 200 characters.
 */
using System.ComponentModel.DataAnnotations;

namespace Zenlelin.Domain.Core.ViewModels.PdfPlaylistViewModels
{
    public class UpdatePdfPlaylistViewModel
    {
        [MaxLength(200)]
        public string Title { get; set; }

        [MaxLength(200)]
        public string Path { get; set; }
    }
}
