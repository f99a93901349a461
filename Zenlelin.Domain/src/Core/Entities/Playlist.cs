/*
 * Describes one playlist: its title and flags, the owning user and company, and the machine it is
 * bound to by physical address. Its items hang off the PlaylistItems list, and each item points
 * back through its PlaylistId.
 */
using System;
using System.Collections.Generic;
using Zenlelin.Domain.Core.Common.Attributes;
using Zenlelin.Domain.Core.Enumerations;

namespace Zenlelin.Domain.Core.Entities
{
    public class Playlist
    {
        public int Id { get; set; }
        public string PlaylistTitle { get; set; }
        public string PlaylistDescription { get; set; }
        public bool IsActive { get; set; }
        public bool IsRepeated { get; set; }
        public string MachinePhysicalAddress { get; set; }
        public string UserId { get; set; }
        public int? CompanyId { get; set; }
        public bool IsShared { get; set; }
        public bool IsAndroid { get; set; }
        public int? PdfPlaylistId { get; set; }
        public TransitionEffect? Transition { get; set; }
        public bool FitToVideoSize { get; set; }
        public bool IsTouchAllowed { get; set; }

        /// <summary>
        /// The last four members carry DatabaseIgnore, unlike the scalar properties above them;
        /// Machine and User are object forms of the MachinePhysicalAddress and UserId keys, and
        /// nothing in this class keeps each pair in step.
        /// </summary>
        [DatabaseIgnore]
        public DateTime DateCreated { get; set; }

        [DatabaseIgnore]
        public Machine Machine { get; set; }

        [DatabaseIgnore]
        public ApplicationUser User { get; set; }

        #region Navigation properties
        /// <summary>
        /// Starts as an empty list, so a new playlist can be looped over or added to without a null
        /// check.
        /// </summary>
        [DatabaseIgnore]
        public virtual List<PlaylistItem> PlaylistItems { get; set; } = new List<PlaylistItem>();
        #endregion
    }
}
