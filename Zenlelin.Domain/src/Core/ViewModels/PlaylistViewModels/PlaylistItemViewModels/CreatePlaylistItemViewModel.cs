/*
 * Defines the input for creating a playlist item and a derived update model that adds Id and
 * Position. The update model redeclares most of the create properties, which hides the base ones.
 * A value set through an UpdatePlaylistItemViewModel reference is therefore not seen when the same
 * object is read as a CreatePlaylistItemViewModel, and the reverse also holds. PlaylistId is not
 * redeclared, so both views share it.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Zenlelin.Domain.Core.Enumerations;

namespace Zenlelin.Domain.Core.ViewModels.PlaylistViewModels.PlaylistItemViewModels
{
    public class CreatePlaylistItemViewModel
    {
        [Required]
        public int PlaylistId { get; set; }

        /// <summary>
        /// Nullable, so an item can be created without a parent item id.
        /// </summary>
        public int? ParentItemId { get; set; }

        public PlaylistItemType PlaylistItemType { get; set; }

        [MaxLength(250)]
        public string PlaylistItemTitle { get; set; }

        public bool OpenInFullScreen { get; set; }

        public int? LauncherId { get; set; }

        public TimeSpan? Duration { get; set; }

        public string CustomParameters { get; set; }

        public string FileId { get; set; }

        public string URL { get; set; }

        [MaxLength(500)]
        public string LocalLauncher { get; set; }
    }

    public class UpdatePlaylistItemViewModel : CreatePlaylistItemViewModel
    {
        [Required]
        public int Id { get; set; }

        public int? ParentItemId { get; set; }

        public PlaylistItemType PlaylistItemType { get; set; }

        [MaxLength(250)]
        public string PlaylistItemTitle { get; set; }

        public bool OpenInFullScreen { get; set; }

        public int? LauncherId { get; set; }

        public TimeSpan? Duration { get; set; }

        public string CustomParameters { get; set; }

        public string FileId { get; set; }

        public string URL { get; set; }

        /// <summary>
        /// Position exists only on the update model and has no counterpart in the base class.
        /// </summary>
        public int Position { get; set; }

        [MaxLength(500)]
        public string LocalLauncher { get; set; }
    }
}
