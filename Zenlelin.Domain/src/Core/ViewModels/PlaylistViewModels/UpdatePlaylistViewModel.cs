using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.Enumerations;

namespace Zenlelin.Domain.Core.ViewModels.PlaylistViewModels
{
    /// <summary>
    /// Same fields as the create request plus the Id of the playlist to change.
    /// </summary>
    public class UpdatePlaylistViewModel
    {
        [Required]
        public int Id { get; set; }

        [Required]
        [MaxLength(100)]
        public string PlaylistTitle { get; set; }

        [MaxLength(200)]
        public string PlaylistDescription { get; set; }

        public bool IsRepeated { get; set; }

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

        [Required]
        public List<PlaylistItem> PlaylistItems { get; set; }

        public List<string> UsersWhoHaveAccessIds { get; set; }
    }
}
