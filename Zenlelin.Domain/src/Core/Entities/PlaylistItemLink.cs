/*
 * Describes one link within a playlist item, holding a Link string, an IsFile flag and a FileId,
 * plus zoom, fit-to-screen, PDF start page and optional durations and refresh interval.
 */
using System;
using System.Collections.Generic;

using Zenlelin.Domain.Core.Common.Attributes;

namespace Zenlelin.Domain.Core.Entities
{
    public class PlaylistItemLink
    {
        public int Id { get; set; }

        public int PlaylistItemId { get; set; }

        public string Link { get; set; }

        public bool IsFile { get; set; }

        public string FileId { get; set; }

        /// <summary>
        /// Defaults to 100, while InnerItemLink.ZoomLevel defaults to 0.
        /// </summary>
        public int ZoomLevel { get; set; } = 100;

        public bool FitToScreen { get; set; }

        public int? PdfStartPage { get; set; }

        public TimeSpan? Duration { get; set; }

        public TimeSpan? RefreshInterval { get; set; }

        public TimeSpan? InnerItemDuration { get; set; }

        [DatabaseIgnore]
        public virtual File File { get; set; }

        /// <summary>
        /// Initialized to an empty list, so a new instance has no null here unless it is
        /// reassigned; File above starts null.
        /// </summary>
        [DatabaseIgnore]
        public virtual List<InnerItemLink> InnerItemLinks { get; set; } = new List<InnerItemLink>();
    }
}
