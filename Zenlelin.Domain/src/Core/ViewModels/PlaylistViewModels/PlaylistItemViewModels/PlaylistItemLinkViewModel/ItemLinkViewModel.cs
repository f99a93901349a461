using System;
using System.Collections.Generic;
using Zenlelin.Domain.Core.Entities;

namespace Zenlelin.Domain.Core.ViewModels.PlaylistViewModels.PlaylistItemViewModels.PlaylistItemLinkViewModel
{
    /// <summary>
    /// Link and timing data for one playlist item and its inner items.
    /// </summary>
    public class ItemLinkViewModel
    {
        public string Link { get; set; }

        public int ZoomLevel { get; set; }

        public int? PdfStartPage { get; set; }

        public TimeSpan? Duration { get; set; }

        /// <summary>
        /// Time interval after which the given link should be refreshed
        /// It applies only for Internet Browser items (ProgramLauncher == -2)
        /// </summary>
        public TimeSpan? RefreshInterval { get; set; }

        public TimeSpan? InnerItemDuration { get; set; }

        public List<InnerItemLink> InnerItemLinks { get; set; }
    }
}
