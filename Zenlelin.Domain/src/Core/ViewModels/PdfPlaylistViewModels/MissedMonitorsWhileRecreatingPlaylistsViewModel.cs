/*
 * Holds two string lists of monitors, each for the reason named by its property.
 */
using System.Collections.Generic;

namespace Zenlelin.Domain.Core.ViewModels.PdfPlaylistViewModels
{
    public class MissedMonitorsWhileRecreatingPlaylistsViewModel
    {
        public IEnumerable<string> MonitorsWithBadNaming { get; set; }
        public IEnumerable<string> MonitorsWithNotAppropriatePhysicalAddress { get; set; }
    }
}
