using System.Drawing;

namespace Client.Helpers
{
    public class MonitorAreaHelper
    {
        /// <summary>
        /// Width and height must be integer text; int.Parse throws otherwise.
        /// </summary>
        public static Rectangle CreateRectangle(int x, int y, string width, string height)
        {
            return new Rectangle(x, y, int.Parse(width), int.Parse(height));
        }
    }
}
