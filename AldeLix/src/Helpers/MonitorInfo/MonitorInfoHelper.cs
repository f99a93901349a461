using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using log4net;

namespace AldeLix.Helpers.MonitorInfo
{
    /// <summary>
    /// A display's real size in pixels, which Windows Forms reports divided by the display's
    /// scaling (e.g. 1920 wide at 150 % reads as 1280).
    /// </summary>
    public static class MonitorInfoHelper
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// -1 asks EnumDisplaySettings for the mode in use now, not for an entry from the display's
        /// mode list.
        /// </summary>
        private const int ENUM_CURRENT_SETTINGS = -1;

        /// <summary>
        /// Mirrors the display variant of the Win32 DEVMODEW: dmPositionX to dmDisplayFixedOutput
        /// overlay the printer fields of its union, so field order and sizes must not change.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct DEVMODE
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmDeviceName;
            public short dmSpecVersion;
            public short dmDriverVersion;
            public short dmSize;
            public short dmDriverExtra;
            public int dmFields;
            public int dmPositionX;
            public int dmPositionY;
            public int dmDisplayOrientation;
            public int dmDisplayFixedOutput;
            public short dmColor;
            public short dmDuplex;
            public short dmYResolution;
            public short dmTTOption;
            public short dmCollate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmFormName;
            public short dmLogPixels;
            public int dmBitsPerPel;
            public int dmPelsWidth;
            public int dmPelsHeight;
            public int dmDisplayFlags;
            public int dmDisplayFrequency;
            public int dmICMMethod;
            public int dmICMIntent;
            public int dmMediaType;
            public int dmDitherType;
            public int dmReserved1;
            public int dmReserved2;
            public int dmPanningWidth;
            public int dmPanningHeight;
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern bool EnumDisplaySettings(string deviceName, int modeNum, ref DEVMODE devMode);

        /// <summary>
        /// Real width over the width Windows Forms reports; 1 when the display's settings cannot be
        /// read.
        /// </summary>
        public static float GetScalingFactor(int boundsWidth, string deviceName)
        {
            var bounds = GetBounds(deviceName);
            // A real width of 1920 over a reported 1280 gives 1.5. Zero on either side gives 1
            // rather than a division by zero or a zero factor.
            return boundsWidth > 0 && bounds.Width > 0 ? (float)bounds.Width / boundsWidth : 1f;
        }

        /// <summary>
        /// The display's position and real size; its Windows Forms bounds when its settings cannot
        /// be read.
        /// </summary>
        public static Rectangle GetBounds(string deviceName)
        {
            try
            {
                // dmSize must hold the size of the struct, so the API knows how much of it to
                // fill.
                var devMode = new DEVMODE { dmSize = (short)Marshal.SizeOf(typeof(DEVMODE)) };
                if (EnumDisplaySettings(deviceName, ENUM_CURRENT_SETTINGS, ref devMode))
                {
                    return new Rectangle(devMode.dmPositionX, devMode.dmPositionY, devMode.dmPelsWidth, devMode.dmPelsHeight);
                }
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                _log.Debug($"Display settings of {deviceName} cannot be read: {ex.Message}");
            }

            // Also used when EnumDisplaySettings returns false. An unknown device name gives
            // Rectangle.Empty, which GetScalingFactor turns into 1.
            return Screen.AllScreens.FirstOrDefault(s => s.DeviceName == deviceName)?.Bounds ?? Rectangle.Empty;
        }
    }
}
