using System.Runtime.InteropServices;

namespace AldeLix.DraroLio.Util
{
    public static class MonitorInfo
    {
        /// <summary>
        /// A window's or monitor's edges in screen coordinates, as user32 fills them.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }
    }
}
