using System;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using log4net;
using AldeLix.Walls.Constants;

namespace AldeLix.Walls.Helpers
{
    /// <summary>
    /// Puts the calibration picture on the desktop while a wall is calibrated, and takes it off
    /// again.
    /// </summary>
    public static class CalibrationHelper
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const uint SPIF_UPDATEINIFILE = 0x01;
        private const uint SPIF_SENDWININICHANGE = 0x02;

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern bool SystemParametersInfo(uint uiAction, uint uiParam, string pvParam, uint fWinIni);

        /// <summary>
        /// A calibrated wall gets the calibration picture as wallpaper; anything else clears it.
        /// saveToUserProfile keeps the choice after the user logs off.
        /// </summary>
        public static void SetBackgroundImage(bool isCalibrated, int? wallIndex, bool saveToUserProfile)
        {
            var wallpaperPath = string.Empty;
            if (isCalibrated && wallIndex.HasValue)
            {
                var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ValueConstants.PublisherName);
                Directory.CreateDirectory(folder);
                wallpaperPath = Path.Combine(folder, $"{SpacedeskConstants.WallName}{wallIndex}.bmp");
                Properties.Resources.CalibrateImg.Save(wallpaperPath, ImageFormat.Bmp);
            }

            var flags = SPIF_SENDWININICHANGE | (saveToUserProfile ? SPIF_UPDATEINIFILE : 0);
            if (!SystemParametersInfo(SpacedeskConstants.SPI_SETDESKWALLPAPER, 0, wallpaperPath, flags))
            {
                _logger.Warn($"The wallpaper could not be set to '{wallpaperPath}'.");
            }
        }
    }
}
