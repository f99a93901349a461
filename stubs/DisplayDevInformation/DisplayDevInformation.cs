// Stand-in for DisplayDevInformation (monitors as the Windows display driver lists them; not served):
// the members the agent calls. A machine without that driver lists one active monitor for each
// screen that Windows Forms reports, the first primary one marked as the primary device.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace DisplayDevInformation
{
    [Flags]
    public enum DevStates
    {
        ACTIVE = 1,
        ATTACHED = 2
    }

    public class DisplayDevices
    {
        [Flags]
        public enum DisplayDeviceStateFlags
        {
            AttachedToDesktop = 0x1,
            PrimaryDevice = 0x4
        }
    }

    public class DisplayDevInformation
    {
        public class MONITOR_INFORMATION
        {
            public string Device_Name { get; set; }

            public string Device_ID { get; set; }

            public string Registry_Key { get; set; }

            public DevStates State { get; set; }

            public DisplayDevices.DisplayDeviceStateFlags State_Flags { get; set; }
        }

        public List<MONITOR_INFORMATION> AllMonitors
        {
            get
            {
                return Screen.AllScreens.Select((screen, index) => new MONITOR_INFORMATION
                {
                    Device_Name = screen.DeviceName + "\\Monitor0",
                    Device_ID = "UID" + (index + 1),
                    Registry_Key = "MONITOR\\Default_Monitor\\UID" + (index + 1),
                    State = DevStates.ACTIVE | DevStates.ATTACHED,
                    State_Flags = screen.Primary
                        ? DisplayDevices.DisplayDeviceStateFlags.AttachedToDesktop | DisplayDevices.DisplayDeviceStateFlags.PrimaryDevice
                        : DisplayDevices.DisplayDeviceStateFlags.AttachedToDesktop
                }).ToList();
            }
        }
    }
}
