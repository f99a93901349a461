using System.Collections.Generic;

namespace AldeLix.DraroLio.Info_classes
{
    /// <summary>
    /// One screen and the applications known to run on it.
    /// </summary>
    public class ScreenAppData
    {
        public ScreenAppData(ScreenInfo1 screenInfo)
        {
            ScreenInfo = screenInfo;
        }

        public ScreenInfo1 ScreenInfo { get; }

        /// <summary>
        /// A field, because the screen manager fills it by ref.
        /// </summary>
        public List<ApplicationInfo> ApplicationsData = new List<ApplicationInfo>();
    }
}
