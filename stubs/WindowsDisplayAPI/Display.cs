// Stand-in for WindowsDisplayAPI (Windows display devices; not served): the members the agent's
// space-wall registry service calls. A machine without the Windows display API lists one display for
// each screen that Windows Forms reports.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace WindowsDisplayAPI
{
    public class Display
    {
        public string DisplayName { get; private set; }

        public string DevicePath { get; private set; }

        public bool IsGDIPrimary { get; private set; }

        public static IEnumerable<Display> GetDisplays()
        {
            return Screen.AllScreens.Select((screen, index) => new Display
            {
                DisplayName = screen.DeviceName,
                DevicePath = "MONITOR\\Default_Monitor\\UID" + (index + 1),
                IsGDIPrimary = screen.Primary
            }).ToList();
        }
    }
}
