using System;

namespace Zenlelin.Domain.Core.Entities
{
    /// <summary>
    /// A named, coloured tag that groups monitors; its creator may share it with other users.
    /// </summary>
    public class MonitorTag
    {
        public int Id { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public string Color { get; set; }

        public bool IsShared { get; set; }

        public string CreatorUserId { get; set; }

        public int? IdAssignedPdfPlaylist { get; set; }

        public int? StartDelay { get; set; }

        public DateTime CreationDateTime { get; set; }
    }
}
