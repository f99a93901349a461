/*
 * A cursor position with a flag telling whether a button is held.
 */
namespace Zenlelin.Common.Domain.Models.RemoteDesktopModels
{
    public class CursorPoint
    {
        public bool IsHold { get; set; }

        public int XMousePos { get; set; }

        public int YMousePos { get; set; }
    }
}
