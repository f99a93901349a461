using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using log4net;
using Newtonsoft.Json;
using Zenlelin.Domain.Core.RealtimeInteraction.Notifications;
using Zenlelin.Domain.Core.RealtimeInteraction.ReceivedDataModels;
using AldeLix.Helpers;
using AldeLix.Services.Singletones;
using AldeLix.Walls.Managers;

namespace AldeLix.DraroLio.Util
{
    /// <summary>
    /// The windows open on this machine: their list for the web, and pictures of one window that
    /// a user watches in full screen.
    /// </summary>
    public static class ActiveWindowsManager
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static readonly ConcurrentDictionary<IntPtr, Timer> _fullscreenWindows = new ConcurrentDictionary<IntPtr, Timer>();

        /// <summary>
        /// Sends the visible, titled windows (handle, title, process) for the user who asked.
        /// </summary>
        public static async Task SendWindowsPreviewInfoAsync(string userId)
        {
            var windows = new List<object>();
            Win32ApiHelper.EnumWindows((hWnd, lParam) =>
            {
                var length = Win32ApiHelper.GetWindowTextLength(hWnd);
                if (!Win32ApiHelper.IsWindowVisible(hWnd) || length == 0)
                {
                    return true;
                }

                var title = new StringBuilder(length + 1);
                Win32ApiHelper.GetWindowText(hWnd, title, length + 1);
                Win32ApiHelper.GetWindowThreadProcessId(hWnd, out uint processId);
                string processName;
                try
                {
                    processName = Process.GetProcessById((int)processId).ProcessName;
                }
                catch (ArgumentException)
                {
                    processName = null;
                }

                windows.Add(new { Handle = hWnd.ToInt64(), Title = title.ToString(), ProcessName = processName });
                return true;
            }, 0);

            var package = JsonConvert.SerializeObject(new MachineWindowsInfoViewModel { UserId = userId, WindowsPreviewInfo = windows });
            await WallsServerInteractionManager.SendPackageToServerAsync(package, ServerInteractionProvider.ServerUrl + "/api/Machine/SendActiveWindows", "windows preview");
        }

        /// <summary>
        /// Sends a width x height picture of the window every refreshRate milliseconds, replacing
        /// any earlier rate for that window.
        /// </summary>
        public static void SetFullscreenWindow(IntPtr hwnd, int refreshRate, int width, int height)
        {
            DisposeFullscreenWindow(hwnd);

            var timer = new Timer(Math.Max(refreshRate, 100)) { AutoReset = false };
            timer.Elapsed += async (s, e) =>
            {
                try
                {
                    var rect = new MonitorInfo.RECT();
                    Win32ApiHelper.GetWindowRect(hwnd, ref rect);
                    var area = Rectangle.FromLTRB(rect.left, rect.top, rect.right, rect.bottom);
                    await ServerInteractionProvider.SendImageAsync(new ClientScreenImage
                    {
                        MachinePhysicalAddress = PhysicalAddressHelper.GetLocalPhysicalAddress(),
                        Handler = hwnd.ToString(),
                        Image = area.Width > 0 && area.Height > 0 ? SnapshotManager.Capture(area, width, height) : null
                    });
                }
                catch (Exception ex)
                {
                    _log.Error($"Picture of window {hwnd} failed", ex);
                }

                if (_fullscreenWindows.TryGetValue(hwnd, out var current) && current == timer)
                {
                    timer.Start();
                }
            };

            _fullscreenWindows[hwnd] = timer;
            timer.Start();
        }

        public static void DisposeFullscreenWindow(IntPtr hwnd)
        {
            if (_fullscreenWindows.TryRemove(hwnd, out var timer))
            {
                timer.Stop();
                timer.Dispose();
            }
        }
    }
}
