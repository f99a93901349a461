/*
 * Read model of a PDF playlist, carrying the create fields plus its id, creation time and user id,
 * with no validation attributes.
 */
using System;

namespace Zenlelin.Domain.Core.ViewModels.PdfPlaylistViewModels
{
    public class PdfPlaylistViewModel
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string FileId { get; set; }
        public string Path { get; set; }
        public DateTime DateCreated { get; set; }
        public string UserId { get; set; }
        public string MachinePhysicalAddress { get; set; }
        public string Material { get; set; }
        public string Cell { get; set; }
    }
}
