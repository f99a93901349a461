using Zenlelin.Domain.Common;
using System;

namespace Zenlelin.Domain.Entities
{    
    /// <summary>
    /// One playlist entry; which fields are used depends on PlaylistItemType.
    /// </summary>
    public class PlaylistItem
    {
        public int Id { get; set; }
        public int PlaylistId { get; set; }

        /// <summary>
        /// Playlist Item Type Enumeration Values:
        /// [1 = File, 2 = URL, 3 = Local File]
        /// </summary>
        public int PlaylistItemType { get; set; }

        /// <summary>
        /// The user-supplied title of the current playlist item
        /// </summary>
        public string PlaylistItemTitle { get; set; }

        public bool OpenInFullScreen { get; set; }

        /// <summary>
        /// Nullable because only some items run through a launcher.
        /// </summary>
        public int? LauncherId { get; set; }

        /// <summary>
        /// Content Duration
        /// </summary>
        public TimeSpan? Duration { get; set; }

        public string CustomParameters { get; set; }

        /// <summary>
        /// Set only for File items; it matches File.Id, the stored name.
        /// </summary>
        public string FileId { get; set; }

        /// <summary>
        /// The original URL string (Provided that the current item type is URL).
        /// </summary>
        public string URL { get; set; }

        /// <summary>
        /// How this item should be positioned in the parent playlist.
        /// This value is of the Integer data type.
        /// </summary>
        public int Position { get; set; }

        /// <summary>
        /// Holds a launcher by text, separate from LauncherId.
        /// </summary>
        public string LocalLauncher { get; set; }

        /// <summary>
        /// If this value is not provided, the DB read operator should set it. 
        /// (So don't override this statement).
        /// </summary>
        [DatabaseIgnore]
        public virtual File File { get; set; }

        /// <summary>
        /// If this value is not provided, the DB read operator should set it. 
        /// (So don't override this statement).
        /// </summary>
        [DatabaseIgnore]
        public virtual Launcher Launcher { get; set; }
    }
}
