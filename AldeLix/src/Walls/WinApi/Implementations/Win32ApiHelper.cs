using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace AldeLix.Walls.WinApi.Implementations
{
    /// <summary>
    /// Where Windows puts each display, read once and kept until a preset changes the displays.
    /// </summary>
    public static class Win32ApiHelper
    {
        private static readonly object _cacheLock = new object();

        private static Dictionary<string, Point> _displayPositions;

        /// <summary>
        /// Each display's top-left corner on the desktop, keyed by its Windows display number as
        /// text, e.g. "2" for \\.\DISPLAY2.
        /// </summary>
        public static Dictionary<string, Point> GetPositionsAndWindowsIdsByScreenNumber()
        {
            lock (_cacheLock)
            {
                return _displayPositions ?? (_displayPositions = Screen.AllScreens
                    .Select((screen, index) => new
                    {
                        Number = Regex.Match(screen.DeviceName, @"\d+$"),
                        Index = index,
                        screen.Bounds.Location
                    })
                    .ToDictionary(s => s.Number.Success ? s.Number.Value : (s.Index + 1).ToString(), s => s.Location));
            }
        }

        public static void ResetDisplayPositionsCache()
        {
            lock (_cacheLock)
            {
                _displayPositions = null;
            }
        }
    }
}
