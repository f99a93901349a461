using Zenlelin.Domain.Core.Common.MonitorKey;

namespace Zenlelin.Domain.Core.ViewModels.MonitorViewModels
{
    /// <summary>
    /// One playlist for several monitors; a null IdPlaylist takes the assigned playlist away.
    /// </summary>
    public class PluralAssignment
    {
        public int? IdPlaylist { get; set; }

        public MonitorKey[] MonitorKeys { get; set; }
    }
}
