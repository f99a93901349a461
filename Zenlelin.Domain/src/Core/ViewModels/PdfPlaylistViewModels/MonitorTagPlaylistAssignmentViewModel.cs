/*
 * Links a list of monitor tag ids to one optional playlist id.
 */
using System.Collections.Generic;

namespace Zenlelin.Domain.Core.ViewModels.PdfPlaylistViewModels
{
    public class MonitorTagPlaylistAssignmentViewModel
    {
        public List<int> MonitorTagIds { get; set; }
        public int? IdPlaylist { get; set; }
    }
}
