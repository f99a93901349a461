/*
 * Describes a PDF playlist: title, referenced file id and path, creation date, owning user, target
 * machine by physical address, and Material and Cell strings.
 */
using System;

namespace Zenlelin.Domain.Core.Entities
{
    public class PdfPlaylist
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
