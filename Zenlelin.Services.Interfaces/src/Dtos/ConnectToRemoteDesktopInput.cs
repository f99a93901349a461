/*
 * Holds the input for a remote desktop connection: a monitor key, the height and width of the
 * showing area, and two bounds kept as strings.
 */
using Zenlelin.Domain.Core.Common.MonitorKey;

namespace Zenlelin.Services.Interfaces.Dtos
{
    public class ConnectToRemoteDesktopInput
    {
        public MonitorKey MonitorKey { get; set; }
        public int ShowAreaHeight { get; set; }
        public int ShowAreaWidth { get; set; }

        public string BoundX { get; set; }
        public string BoundY { get; set; }
    }
}
