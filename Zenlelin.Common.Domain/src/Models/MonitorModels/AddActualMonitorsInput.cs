/*
 * A monitor key with its bounds, whose X and Y are carried as strings.
 */
namespace Zenlelin.Common.Domain.Models.MonitorModels
{
    public class AddActualMonitorsInput
    {
        public string MonitorUniqueKey { get; set; }
        public string BoundX { get; set; }
        public string BoundY { get; set; }
    }
}
