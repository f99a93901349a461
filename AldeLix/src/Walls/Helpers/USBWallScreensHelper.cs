using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace AldeLix.Walls.Helpers
{
    /// <summary>
    /// The screens Windows shows, as pairs of display number and display name, e.g. 2 and
    /// "DISPLAY2" for \\.\DISPLAY2.
    /// </summary>
    public static class USBWallScreensHelper
    {
        /// <summary>
        /// Null until RetrieveScreens has run.
        /// </summary>
        public static List<KeyValuePair<int, string>> ScreensList { get; private set; }

        public static void RetrieveScreens()
        {
            ScreensList = Screen.AllScreens
                .Select((screen, index) =>
                {
                    var number = Regex.Match(screen.DeviceName, @"\d+$");
                    return new KeyValuePair<int, string>(
                        number.Success ? int.Parse(number.Value) : index + 1,
                        screen.DeviceName.TrimStart('\\', '.'));
                })
                .OrderBy(screen => screen.Key)
                .ToList();
        }
    }
}
