using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.Enumerations;
using Zenlelin.Domain.Core.ViewModels.AccountViewModels.UserModels;

namespace Zenlelin.Domain.Core.ViewModels.PlaylistViewModels
{
    /// <summary>
    /// Full playlist for display, with user details instead of bare user ids.
    /// </summary>
    public class DisplayPlaylistViewModel
    {
        /// <summary>
        /// Required has no effect on a non-nullable int, so a missing Id binds as 0.
        /// </summary>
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

        public DateTime DateCreated { get; set; }
        public bool IsShared { get; set; }
        public bool IsAndroid { get; set; }

        public bool IsSharedWithAllUsers { get; set; }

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
        public List<PersonalDataViewModel> UsersWhoHaveAccess { get; set; }
    }

    /// <summary>
    /// A user's owned and shared playlists as full entities.
    /// </summary>
    public class PlaylistsByUserViewModel
    {
        public PersonalDataViewModel User { get; set; }
        public List<Playlist> OwnedPlaylists { get; set; }
        public List<Playlist> SharedPlaylists { get; set; }
    }
}
