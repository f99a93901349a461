/*
 * Targets a screen by string id and gives the integer width and height of its image.
 */
namespace Zenlelin.Common.Domain.Models.MonitorModels
{
    public class UpdateMonitorImageResolution
    {
        public string ScreenId { get; set; }
        public int ImageResolutionWidth { get; set; }
        public int ImageResolutionHeight { get; set; }
    }
}
