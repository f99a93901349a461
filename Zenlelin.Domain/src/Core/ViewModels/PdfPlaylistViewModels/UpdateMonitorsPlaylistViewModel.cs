using System.Collections.Generic;

namespace Zenlelin.Domain.Core.ViewModels.PdfPlaylistViewModels
{
    /// <summary>
    /// A PDF playlist to assign to the monitor tags given, whose monitors then get it anew.
    /// </summary>
    public class UpdateMonitorsPlaylistViewModel
    {
        public int PdfPlaylistId { get; set; }

        public IEnumerable<int> MonitorTagIds { get; set; }
    }
}
