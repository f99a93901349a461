/*
 * Input for creating a PDF playlist record, where only Title is required and length attributes cap
 * most of the other strings.
 */
using System.ComponentModel.DataAnnotations;

namespace Zenlelin.Domain.Core.ViewModels.PdfPlaylistViewModels
{
    public class CreatePdfPlaylistViewModel
    {
        [Required]
        [MaxLength(200)]
        public string Title { get; set; }

        [MaxLength(100)]
        public string FileId { get; set; }

        [MaxLength(200)]
        public string Path { get; set; }

        /// <summary>
        /// A null value passes, but any value that is given must be 10 to 12 characters long.
        /// </summary>
        [MinLength(10)]
        [MaxLength(12)]
        public string MachinePhysicalAddress { get; set; }

        public string Material { get; set; }

        public string Cell { get; set; }
    }
}
