/*
 * A mouse click kind with integer X and Y cursor positions.
 */
namespace Zenlelin.Common.Domain.Models.RemoteDesktopModels
{
    public class ClickPoint
    {
        public ClickType ClickType { get; set; }

        public int XMousePos { get; set; }

        public int YMousePos { get; set; }
    }
}
