/*
 * Describes one entry of a playlist: what it shows, for how long, and display options such as
 * muting, stretching, PDF scrolling, theme and split layout. PlaylistId ties the entry to its
 * Playlist, and Position holds its place there. Optional settings objects for RSS, borders and
 * timers, plus lists of links and folder files, hang off it as navigation properties.
 */
using System;
using System.Collections.Generic;
using Zenlelin.Domain.Core.Common.Attributes;
using Zenlelin.Domain.Core.Enumerations;

namespace Zenlelin.Domain.Core.Entities
{
    public class PlaylistItem
    {
        public int Id { get; set; }
        /// <summary>
        /// Nullable, so an item may have no parent; a value refers to another item by its Id.
        /// </summary>
        public int? ParentItemId { get; set; }
        public int PlaylistId { get; set; }
        /// <summary>
        /// A plain int rather than an enumeration, so this class accepts any integer here.
        /// </summary>
        public int PlaylistItemType { get; set; }
        public string PlaylistItemTitle { get; set; }
        public bool OpenInFullScreen { get; set; }
        public bool SkipIfNoInternet { get; set; }
        public bool IncognitoMode { get; set; }
        public LayoutSplitViewType LayoutSplitViewType { get; set; }
        public SortOrder Order { get; set; }
        public bool IsMuted { get; set; }
        public bool PdfScrollEnabled { get; set; }
        public int? SecondsToScrollPdfPage { get; set; }
        public bool IsContentStretched { get; set; }
        public int? LauncherId { get; set; }
        public TimeSpan? Duration { get; set; }
        public string CustomParameters { get; set; }
        public int Position { get; set; }
        public string LocalLauncher { get; set; }
        public bool IsLocal { get; set; }
        public string PlaylistFileName { get; set; }
        public TimeSpan? ExactVideoDuration { get; set; }
        public TimeSpan? PdfPageDuration { get; set; }
        public TimeSpan? FolderItemDuration { get; set; }
        public bool UseExactFolderDuration { get; set; }
        public bool IsTouchAllowed { get; set; }
        public bool IsLead { get; set; }
        public BrowserTheme Theme { get; set; }


        #region Navigation properties
        /// <summary>
        /// Object form of LauncherId; this class does not keep Launcher and LauncherId in step.
        /// </summary>
        [DatabaseIgnore]
        public virtual Launcher Launcher { get; set; }

        [DatabaseIgnore]
        public RssTickerSettings RssConfigs { get; set; }

        [DatabaseIgnore]
        public BordersSettings BordersSettings { get; set; }

        [DatabaseIgnore]
        public TimerConfig TimerConfig { get; set; }

        /// <summary>
        /// Unlike Playlist.PlaylistItems, these two lists have no initializer and stay null until
        /// assigned, so code that reads them must check for null.
        /// </summary>
        [DatabaseIgnore]
        public virtual List<PlaylistItemLink> PlaylistItemLinks { get; set; }

        [DatabaseIgnore]
        public virtual List<Entities.File> PlaylistFolderFiles { get; set; }
        #endregion
    }
}
