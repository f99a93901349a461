using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Timers;
using log4net;
using Zenlelin.Domain.Core.RealtimeInteraction.ReceivedDataModels;
using AldeLix.DraroLio.Info_classes;
using AldeLix.Helpers;
using AldeLix.Services.Singletones;

namespace AldeLix.DraroLio.Util
{
    /// <summary>
    /// Sends pictures of one screen at the screen's own refresh rate, for as long as someone
    /// watches it closely; InstancesCount counts the watchers.
    /// </summary>
    public class SnapshotManager : IDisposable
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly ScreenInfo1 _screen;
        private readonly Timer _timer;
        private bool _sending;

        public int InstancesCount { get; set; }

        public SnapshotManager(ScreenInfo1 screen)
        {
            _screen = screen;
            _timer = new Timer(Math.Max(screen.RefreshRateInMiliSeconds, 100));
            _timer.Elapsed += Timer_Elapsed;
            _timer.Start();
        }

        /// <summary>
        /// Stops the pictures and detaches from the screen, so that the next watcher starts anew.
        /// </summary>
        public void Dispose()
        {
            _timer.Stop();
            _timer.Dispose();
            if (_screen.SnapshotManager == this)
            {
                _screen.SnapshotManager = null;
            }
        }

        /// <summary>
        /// A picture of the area scaled to width x height, as base64 JPEG; null when the machine
        /// has no JPEG encoder.
        /// </summary>
        public static string Capture(Rectangle area, int width, int height)
        {
            using (var screenshot = new Bitmap(area.Width, area.Height))
            {
                using (var graphics = Graphics.FromImage(screenshot))
                {
                    graphics.CopyFromScreen(area.Left, area.Top, 0, 0, area.Size);
                }

                using (var resized = new Bitmap(screenshot, new Size(width, height)))
                using (var stream = new MemoryStream())
                {
                    var jpeg = ImageCodecInfo.GetImageEncoders().FirstOrDefault(e => e.FormatID == ImageFormat.Jpeg.Guid);
                    if (jpeg == null)
                    {
                        return null;
                    }

                    using (var parameters = new EncoderParameters(1))
                    using (var quality = new EncoderParameter(Encoder.Quality, 80L))
                    {
                        parameters.Param[0] = quality;
                        resized.Save(stream, jpeg, parameters);
                    }

                    return Convert.ToBase64String(stream.ToArray());
                }
            }
        }

        private async void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (_sending)
            {
                return;
            }

            _sending = true;
            try
            {
                await ServerInteractionProvider.SendImageAsync(new ClientScreenImage
                {
                    MachinePhysicalAddress = PhysicalAddressHelper.GetLocalPhysicalAddress(),
                    Handler = _screen.ScreenID,
                    Image = Capture(_screen.ScaledBounds, _screen.ImageResolutionWidth, _screen.ImageResolutionHeight)
                });
            }
            catch (Exception ex)
            {
                _log.Error($"Snapshot of screen {_screen.ScreenID} failed", ex);
            }
            finally
            {
                _sending = false;
            }
        }
    }
}
