using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.Enumerations;

namespace Zenlelin.Domain.Core.ViewModels.PlaylistViewModels
{
    /// <summary>
    /// Request to create a playlist with its items and the ids of users given access.
    /// </summary>
    public class CreatePlaylistViewModel
    {
        [Required]
        [MaxLength(100)]
        public string PlaylistTitle { get; set; }

        [MaxLength(200)]
        public string PlaylistDescription { get; set; }

        public bool IsRepeated { get; set; }

        /// <summary>
        /// Only a minimum length is set here, while the PDF and monitor models also cap it at 12.
        /// </summary>
        [MinLength(10)]
        public string MachinePhysicalAddress { get; set; }

        public bool IsShared { get; set; }

        public bool IsAndroid { get; set; }

        public bool IsSharedWithAllUsers { get; set; }
        public int? PdfPlaylistId { get; set; }

        /// <summary>
        /// Playlist transition effect.
        /// </summary>
        public TransitionEffect? Transition { get; set; }

        /// <summary>
        /// If true, all items that contain video will be forced to have the size of the timeline of the first video.
        /// If false, all other items will scale to the size of the timeline of the first item.
        /// </summary>
        public bool FitToVideoSize { get; set; }

        /// <summary>
        /// Defines whether the playlist is touch / non-touch. Non-touch playlists disable inner clickable items.
        /// </summary>
        public bool IsTouchAllowed { get; set; }
        
        /// <summary>
        /// Required rejects null, but an empty list still passes.
        /// </summary>
        [Required]
        public List<PlaylistItem> PlaylistItems { get; set; }

        public List<string> UsersWhoHaveAccessIds { get; set; }
    }
}
