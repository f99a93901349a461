using Zenlelin.Domain.Common;
using System;
using System.Collections.Generic;

namespace Zenlelin.Domain.Entities
{
    /// <summary>
    /// A playlist; its items are not stored with it and have to be loaded.
    /// </summary>
    public class Playlist
    {
        public int Id { get; set; }

        public string PlaylistTitle { get; set; }

        public string PlaylistDescription { get; set; }

        public bool IsActive { get; set; }

        public bool IsRepeated { get; set; }

        public string MachinePhysicalAddress { get; set; }
        

        public string UserId { get; set; }

        /// <summary>
        /// Nullable, so a playlist may have no company.
        /// </summary>
        public int? CompanyId { get; set; }

        /// <summary>
        /// Determines whether the playlist is visible to the other system users or not
        /// </summary>
        public bool IsShared { get; set; }

        /// <summary>
        /// The date that the current playlist has been "created/last-updated" at.
        /// </summary>
        [DatabaseIgnore]
        public DateTime DateCreated { get; set; }

        [DatabaseIgnore]
        public Machine Machine { get; set; }

        /// <summary>
        /// Starts as an empty list, so a playlist that has not been loaded reads as having no items
        /// rather than null.
        /// </summary>
        [DatabaseIgnore]
        public virtual List<PlaylistItem> PlaylistItems { get; set; } = new List<PlaylistItem>();

        [DatabaseIgnore]
        public ApplicationUser User { get; set; }
    }
}
