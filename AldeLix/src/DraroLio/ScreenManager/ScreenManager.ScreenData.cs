/*
 * Keeps the per-screen records in _screenInfoList and the per-screen app lists in
 * _screenAppDataList in step with what is actually running and displayed. FixBrowserProcess
 * follows a launched browser to the process and window it ends up using, writing the handle and
 * title back into the ApplicationInfo. Other methods clamp or reset each screen's image
 * resolution, change snapshot refresh rates and start or stop playlist content. FireStartOptions
 * synchronises playlist files before it checks which of them exist locally. ClearNotRunningApps
 * prunes app entries whose process is gone or has moved to another screen.
 */
using log4net;
using Zenlelin.Domain.Core.Constants.Desktop;
using Zenlelin.Domain.Core.Entities;
using AldeLix.Constants;
using AldeLix.DraroLio.HttpManagement;
using AldeLix.DraroLio.Info_classes;
using AldeLix.DraroLio.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using AldeLix.Services.Singletones.SettingsService;
using Zenlelin.Domain.Core.ViewModels.ScheduleViewModels;
using Zenlelin.Common.Extensions;

using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Zenlelin.Common.Domain.Models.MonitorModels;
using AldeLix.Services.Singletones;
using AldeLix.Helpers;
using AldeLix.Walls.Helpers;
using static AldeLix.DraroLio.Util.Win32ApiHelper;
using WindowsDisplayAPI;
using File = System.IO.File;

namespace AldeLix.DraroLio.ScreenManager
{
    public static partial class ScreenManager
    {
        /// <summary>
        /// Builds a diagnostic string with the handle, title, visibility and owner handle of every
        /// top-level window whose owning process id equals processId, joined by "; ", or "none"
        /// when no window matches.
        /// </summary>
        private static string DescribeProcessWindows(int processId)
        {
            var windows = new List<string>();

            // EnumWindows calls this delegate once per top-level window; returning true keeps the
            // enumeration going to the end.
            EnumWindows(delegate (IntPtr windowHandle, int lParam)
            {
                GetWindowThreadProcessId(windowHandle, out uint pid);
                if (pid == processId)
                {
                    // Titles longer than 255 characters are cut off, because GetWindowText is
                    // given the 256-character capacity as its limit.
                    var sb = new StringBuilder(256);
                    GetWindowText(windowHandle, sb, sb.Capacity);
                    windows.Add($"{windowHandle} (title '{sb}', visible {IsWindowVisible(windowHandle)}, owner {GetWindow(windowHandle, GetWindow_Cmd.GW_OWNER)})");
                }
                return true;
            }, 0);

            return (windows.Count == 0) ? "none" : String.Join("; ", windows);
        }

        public static int GetAllScreensIndexByScreenInfoListIndex(int infoListIndex)
        {
            // The List indexer throws ArgumentOutOfRangeException when infoListIndex is outside
            // _screenInfoList.
            return _screenInfoList[infoListIndex].WindowsScreenIndex;
        }

        /// <summary>
        /// Rebinds myapp to the browser process and window that finally carry the page, retrying
        /// itself recursively with iterationCnt + 1 whenever the tracked process disappears. caller
        /// is filled in by the compiler, so every log line names the method that started the chain.
        /// </summary>
        public static void FixBrowserProcess(ref ApplicationInfo myapp, string  screenId = null, int iterationCnt = 0, [System.Runtime.CompilerServices.CallerMemberName] string caller = "")
        {
            try
            {
                // Starting from the default 0, calls with counts 0 through 5 do real work and the
                // call with count 6 gives up. This exit path also clears LockChromeOperations.
                if (iterationCnt > 5)
                {
                    _log.ErrorFormat("FixBrowserProcess iteration > 5. Exiting. Caller is {0}.", caller);
                    LockChromeOperations = false;
                    return;
                }

                System.Threading.Thread.Sleep(100);
                System.Diagnostics.Process proc = myapp.proc;

                // The launched process can exit at once and leave another process of the same name
                // owning the window. The replacement is the most recently started process with a
                // nonzero main window handle.
                if (myapp.proc.HasExited)
                {
                    _log.WarnFormat("Chrome exited after execution (current iteration of FixBrowserProcess is {0}). Checking if new process has been created. Caller is {1}.", iterationCnt, caller);
                    //  try to find new instance of the  executed browser
                    proc = Process.GetProcessesByName(myapp.PName)
                            .Where(pr => pr.MainWindowHandle != null && pr.MainWindowHandle != IntPtr.Zero)
                            .OrderByDescending(pr => pr.StartTime)
                            .FirstOrDefault();

                    if (proc == null)
                    {
                        _log.ErrorFormat("Cannot locate new chrome process, after process exit immediately after execution. Current iteration of FixBrowserProcess is {0}. Making Recursive call. Caller is {1}.", iterationCnt, caller);
                        // The return stops this call from going on with the exited process once
                        // the deeper retry has finished.
                        FixBrowserProcess(ref myapp, screenId, iterationCnt + 1, caller);
                        return;
                    }
                    else
                    {
                        myapp.proc = proc;
                        myapp.PID = proc.Id;
                    }
                }

                // Maps each window handle of the process to its title. An empty map means the
                // browser has not created a window yet.
                Dictionary<IntPtr, string> windows = GetOpenWindowsFromPID(myapp.proc.Id);
                // Measures the NoWindowTimeoutMs limit for the loop below.
                var waitWatch = Stopwatch.StartNew();
                // Repeats until the process owns at least one window, for at most
                // NoWindowTimeoutMs. The loop is also left early by a recursive retry.
                while (!windows.Any() && waitWatch.ElapsedMilliseconds < NoWindowTimeoutMs)
                {
                    // For Edge the newest matching process is picked again on every pass, so
                    // myapp.proc follows whichever process currently owns a window.
                    if (myapp.IsEdge())
                    {
                        //in case of Edge we're supposed to reinitialize proc, since we exited the original process and launched a new one
                        proc = Process.GetProcessesByName(myapp.PName)
                           .Where(pr => pr.MainWindowHandle != null && pr.MainWindowHandle != IntPtr.Zero)
                           .OrderByDescending(pr => pr.StartTime)
                           .FirstOrDefault();

                        if (proc == null)
                        {
                            _log.ErrorFormat("Cannot locate new chrome process, after process exit immediately after execution. Current iteration of FixBrowserProcess is {0}. Making Recursive call. Caller is {1}.", iterationCnt, caller);
                            FixBrowserProcess(ref myapp, screenId, iterationCnt + 1, caller);
                            return;
                        }
                        else
                        {
                            myapp.proc = proc;
                            myapp.PID = proc.Id;
                        }
                    }

                    // If the process died while we waited, the whole procedure restarts one
                    // iteration deeper.
                    if (myapp.proc.HasExited)
                    {
                        _log.InfoFormat("FixBrowserProcess (current iteration is {0}): Chrome exited after getting open windows. Making Recursive call. Caller is {1}.", iterationCnt, caller);
                        FixBrowserProcess(ref myapp, screenId, iterationCnt + 1, caller);
                        return;
                    }
                    else
                    {
                        // Refresh discards the process data cached by Process before the window
                        // list is read again.
                        myapp.proc.Refresh();
                        windows = GetOpenWindowsFromPID(myapp.proc.Id);
                    }
                }

                // Polls every 100 ms, for at most about 5 seconds, while any window still has the
                // placeholder title, so that the title match below sees the page's own title.
                int titleWaitCnt = 0;
                while (windows.Values.Contains(GeneralConstants.UntitleWindowTitle))
                {
                    // If the limit is reached, matching goes ahead with the placeholder titles
                    // still in the map.
                    if (++titleWaitCnt > 50)
                    {
                        _log.WarnFormat("FixBrowserProcess (current iteration is {0}): window title was not changed in time. Caller is {1}.", iterationCnt, caller);
                        break;
                    }
                    //  wait for the chrome app to change title
                    System.Threading.Thread.Sleep(100);
                    windows = GetOpenWindowsFromPID(myapp.proc.Id);
                }

                // Looks for the window that matches this app and screen. IntPtr.Zero means no
                // match; titleFromWeb is used only in the fallback log.
                IntPtr changedWndHandle = GetChromeWindowHandle(myapp, screenId, windows, out string titleFromWeb);
                if (changedWndHandle != IntPtr.Zero)
                {
                    // The title is read from the same snapshot the handle came from, so the key is
                    // present.
                    myapp.Title = windows[changedWndHandle];
                    myapp.Hwnd = changedWndHandle;
                }
                else
                {
                    //  in case, if something went wrong and used title is not found, MainWindowHandle will help to find proper processs
                    IntPtr processWindow = IntPtr.Zero;
                    // proc is the original process unless one of the lookups above replaced it.
                    if (windows.Keys.Contains(proc.MainWindowHandle))
                    {
                        processWindow = proc.MainWindowHandle;
                    }
                    else
                    {
                        // If no window ever appeared, First throws InvalidOperationException on
                        // the empty map. The catch below logs it and Hwnd keeps its old value.
                        processWindow = windows.First().Key;

                        _log.ErrorFormat("FixBrowserProcess (current iteration is {0}): Cannot locate MainWindowHandle ({1}) in windows list. Taking the first handle from the list: {2}. MainWindowHandle title is {3}. Parameters are {4}. titleFromWeb is {5}. Caller is {6}.",
                        iterationCnt, proc.MainWindowHandle, processWindow, proc.MainWindowTitle, myapp.Parameters, titleFromWeb, caller);
                    }
                    myapp.Hwnd = processWindow;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed. myapp keeps any fields already assigned
                // before the failure.
                _log.Error("FixBrowserProcess", ex);
            }
        }

        /// <summary>
        /// Sets a screen's image resolution to the requested size, capped by its ScaledBounds. For
        /// example, bounds of 1920x1080 and a request of 2560x720 give 1920 wide and 720 high. By
        /// default the other screens are then reduced too.
        /// </summary>
        public static void ChangeScreenImageResolution(UpdateMonitorImageResolution updateMonitorImageResolution, bool isToDecreaseResolutionForScreensExceptFullScreen = true)
        {
            ScreenInfo1 screenInfo;

            try
            {
                // SingleOrDefault throws when several entries share the ID. In that case the list
                // is rebuilt without duplicate IDs and the lookup is retried.
                screenInfo = ScreenInfoList.SingleOrDefault(screen => screen.ScreenID == updateMonitorImageResolution.ScreenId);
            }
            catch (Exception ex)
            {
                _log.ErrorFormat(ex.Message);
                _screenInfoList = _screenInfoList.DistinctBy(screen => screen.ScreenID).ToList();
                screenInfo = ScreenInfoList.SingleOrDefault(screen => screen.ScreenID == updateMonitorImageResolution.ScreenId);
            }

            if (screenInfo != null)
            {
                _log.Info($"Current screen resolution: ({screenInfo.ImageResolutionWidth}" + $":{screenInfo.ImageResolutionHeight})");
                _log.Info($"New screen resolution: ({updateMonitorImageResolution.ImageResolutionWidth}" + $":{updateMonitorImageResolution.ImageResolutionHeight})");

                _log.Info($"Screen bounds: ({screenInfo.ScreenBounds.Width}" + $":{screenInfo.ScreenBounds.Height})");
                _log.Info($"Working area: ({screenInfo.ScreenWorkingArea.Width}" + $":{screenInfo.ScreenWorkingArea.Height})");

                // A request equal to or above the bound is stored as the bound itself.
                if ((updateMonitorImageResolution.ImageResolutionHeight < screenInfo.ScaledBounds.Height))
                {
                    screenInfo.ImageResolutionHeight = updateMonitorImageResolution.ImageResolutionHeight;
                }
                else
                {
                    screenInfo.ImageResolutionHeight = screenInfo.ScaledBounds.Height;
                }

                if ((updateMonitorImageResolution.ImageResolutionWidth < screenInfo.ScaledBounds.Width))
                {
                    screenInfo.ImageResolutionWidth = updateMonitorImageResolution.ImageResolutionWidth;
                }
                else
                {
                    screenInfo.ImageResolutionWidth = screenInfo.ScaledBounds.Width;
                }

                _log.Info($"Current screen resolution after changes: ({screenInfo.ImageResolutionWidth}" + $":{screenInfo.ImageResolutionHeight})");

                // Runs only after a matching screen was updated. An unknown ID changes nothing.
                if (isToDecreaseResolutionForScreensExceptFullScreen)
                {
                    DecreaseResolutionForScreensExceptFullScreen(updateMonitorImageResolution.ScreenId);
                }
            }
            else
            {
                // Only logs. No screen is changed and other screens are not reduced.
                _log.ErrorFormat("Failed to find monitor with id {0} when updating resolution.", updateMonitorImageResolution.ScreenId);
            }
        }

        /// <summary>
        /// Очищаем старое разрешение, чтобы переустановить на дефолтные значения
        /// </summary>
        public static void ResetScreensImageResolution(IEnumerable<string> screenIds)
        {
            // Lazy query, evaluated by the foreach. IDs with no matching screen are ignored, and
            // an empty screenIds resets nothing.
            var screens = ScreenInfoList.Where(screen => screenIds.Any(screenId => screenId == screen.ScreenID));
            foreach (var screen in screens)
            {
                screen.ImageResolutionWidth = DesktopConstants.DefaultImageResolutionWidth;
                screen.ImageResolutionHeight = DesktopConstants.DefaultImageResolutionHeight;
            }
        }

        /// <summary>
        /// Changes imgae refresh rate an all screens
        /// </summary>
        /// <param name="handler">string. Value is Screen.name for screens, that are captured by Snapshot Manager, or chrome handler (Hwnd) for full screen apps</param>
        /// <param name="refreshRate">refresh interval in miliseconds</param>
        public static void ChangeImageRefreshRateInterval(string handler, int? refreshRate, int? width, int? height)
        {
            // A GUID handler selects the screen branch, where it is used as a ScreenID. Any other
            // string is treated as a decimal window handle.
            bool isFullscreen = IsGuid(handler);

            if (!isFullscreen)
            {
                // If parsing fails, hwndInt stays 0 and a zero handle is passed on.
                int.TryParse(handler, out int hwndInt);
                IntPtr hwnd = (IntPtr)hwndInt;
                if (refreshRate == null)
                {
                    ActiveWindowsManager.DisposeFullscreenWindow(hwnd);
                }
                else
                {
                    // width and height must be non-null when refreshRate is set; otherwise .Value
                    // throws InvalidOperationException.
                    ActiveWindowsManager.SetFullscreenWindow(hwnd, refreshRate.Value, width.Value, height.Value);
                }
            }
            else
            {
                ScreenInfo1 screen = ScreenInfoList.FirstOrDefault(x => x.ScreenID == handler);
                if (refreshRate == null)
                {
                    // A null rate releases one user of the snapshot manager and disposes it when
                    // the count reaches 0. An unknown screen or a missing manager is ignored.
                    if (screen?.SnapshotManager != null)
                    {
                        screen.SnapshotManager.InstancesCount--;
                        if (screen.SnapshotManager.InstancesCount == 0)
                            screen.SnapshotManager.Dispose();
                    }
                }
                else if (screen == null || (refreshRate == SettingsService.Instance.Config.SnapshotInterval * 1000 && screen.RefreshRateInMiliSeconds == refreshRate))
                {
                    // Nothing to do for an unknown screen, or when the requested rate is already
                    // both the configured default and the screen's rate. SnapshotInterval is in
                    // seconds, so a value of 5 compares against 5000 ms.
                    return;
                }
                else if (refreshRate == SettingsService.Instance.Config.SnapshotInterval * 1000)
                {
                    // Returning to the default rate disposes the snapshot manager but leaves
                    // RefreshRateInMiliSeconds at its old value.
                    if (screen.SnapshotManager != null)
                        screen.SnapshotManager.Dispose();
                }
                else
                {
                    // A non-default rate is stored first, because the snapshot manager is
                    // initialised after it with ShowImageInSnapshot set to false.
                    screen.RefreshRateInMiliSeconds = refreshRate.Value;
                    screen.ShowImageInSnapshot = false;
                    screen.InitSnapshotManager();
                }
            }
        }

        /// <summary>
        /// Reduces the image resolution of the screen with the largest image resolution
        /// </summary>
        public static void DecreaseResolutionOfTheFullScreen()
        {
            // Picks the screen with the largest image area (width times height). Max throws
            // InvalidOperationException on an empty list, and ties go to the first screen in list
            // order.
            var maxResolution = ScreenInfoList.Max(screen => screen.ImageResolutionHeight * screen.ImageResolutionWidth);
            var screenInfo = ScreenInfoList.FirstOrDefault(screen => screen.ImageResolutionHeight * screen.ImageResolutionWidth == maxResolution);
            if (screenInfo != null)
            {
                // Each call lowers height and width by one default step.
                screenInfo.ImageResolutionHeight -= DesktopConstants.DefaultImageResolutionHeight;
                screenInfo.ImageResolutionWidth -= DesktopConstants.DefaultImageResolutionWidth;
            }
        }

        public static bool CheckIsPlaylistsRunning()
        {
            // True as soon as any screen's content manager reports running content.
            return _screenInfoList.Where(x => x.ContentManager.IsContentRunning).Any();
        }

        public static void StopAllContent()
        {
            foreach (var screenInfo in _screenInfoList)
            {
                screenInfo.ContentManager.StopContent(false);
            }
        }

        /// <summary>
        /// Reports the configured location name as the main screen's title to the gateway. The
        /// machine is identified by its local physical address and the screen by its ScreenID. With
        /// no main screen, no request is sent.
        /// </summary>
        public static async Task RenameMainScreenToLocationNameAsync()
        {
            var mainScreen = GetMainScreen();
            if (mainScreen == null) return;

            // The scheme follows UseHttpsConnection; host and port come from the gateway settings.
            string schema = SettingsService.Instance.Config.UseHttpsConnection ? "https" : "http";
            var apiUrl = $"{schema}://{SettingsService.Instance.Config.GatewayIp}:{SettingsService.Instance.Config.GatewayPort}/api/Monitor/UpdateMonitorTitle";
            var model = new Zenlelin.Domain.Core.ViewModels.MonitorViewModels.UpdateMonitorTitleViewModel()
            {
                MachinePhysicalAddress = PhysicalAddressHelper.GetLocalPhysicalAddress(),
                MonitorHandler = mainScreen.ScreenID,
                Title = SettingsService.Instance.Config.LocationName
            };

            await HttpManager.SendRequestToWebClient(apiUrl, model);
        }
        #region Helpers

        /// <summary>
        /// Moves the cursor to the centre of the window rectangle using integer division. For
        /// example, left 0, right 1920, top 0, bottom 1080 gives (960, 540).
        /// </summary>
        private static void SetCursorOnSpecificScreen(IntPtr Hwnd)
        {
            MonitorInfo.RECT windowRect = new MonitorInfo.RECT();
            GetWindowRect(Hwnd, ref windowRect);
            SetCursorPos((windowRect.left + windowRect.right) / 2, (windowRect.bottom + windowRect.top) / 2);
        }

        /// <summary>
        /// Removes from _screenInfoList every entry whose ScreenID also appears in
        /// newScreenInfoList; entries with other IDs are kept.
        /// </summary>
        private static void DeleteObsoleteScreens(IEnumerable<ScreenInfo1> newScreenInfoList)
        {
            foreach (var screenInfo in newScreenInfoList)
            {
                _screenInfoList.RemoveAll(x => x.ScreenID == screenInfo.ScreenID);
            }
        }

        /// <summary>
        /// Prepares and starts playlists on every playlist screen. Files are synchronised first so
        /// that the existence checks below see the downloaded files. With isRestart the playlists
        /// are emptied instead of started.
        /// </summary>
        private static void FireStartOptions(bool isRestart = false)
        {
            var screenInfoPlaylistManager = _screenInfoList.Where(x => x.IsPlaylist).ToList();

            // Items from all playlist screens are gathered so that one synchronisation call covers
            // them all.
            var allPlaylistItems = screenInfoPlaylistManager.SelectMany(x => x.AssignedPlaylist.PlaylistItems).ToList();
            SynchService.SynchFiles(allPlaylistItems);
            RefreshScreensInfoListWithSynchData();

            string filesPath = DirectoryHelper.GetPlaylistDataFilesPath();
            DirectoryHelper.EnsurePath(filesPath);

            foreach (var screenInfo in screenInfoPlaylistManager)
            {
                screenInfo.AssignedPlaylist.PlaylistItems.ForEach(playlistItem =>
                {
                    // A null file name falls back to the bare folder path.
                    var fullPathScreenFile = Path.Combine(filesPath, playlistItem.PlaylistFileName ?? string.Empty);
                    if (!File.Exists(fullPathScreenFile))
                    {
                        var errorMsg = $"File doesn't exist [screen = {screenInfo.ScreenName}, playlist = {screenInfo.AssignedPlaylist.PlaylistTitle}, item = {playlistItem.PlaylistFileName}]";

                        _log.Debug(errorMsg);
                    }
                });

                // Only items backed by a local file stay in the playlist; an item without a file
                // name points at the folder itself, which File.Exists rejects.
                screenInfo.AssignedPlaylist.PlaylistItems.RemoveAll(x => !File.Exists(Path.Combine(filesPath, x.PlaylistFileName ?? string.Empty)));

                if (isRestart)
                {
                    // Clearing happens after pruning, so on restart no items remain and
                    // StartContent is not called.
                    screenInfo.AssignedPlaylist.PlaylistItems.Clear();
                    //clear assigned playlist in case of restart app
                }
                else
                {
                    screenInfo.ContentManager.StartContent(screenInfo.AssignedPlaylist, true);
                }
            }
        }

        private static bool ProcessExists(int iProcessID)
        {
            // Scans all processes in the system for a matching id.
            foreach (Process process in Process.GetProcesses())
            {
                if (process.Id == iProcessID)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Tells whether the process's window lies on Screen.AllScreens[allScreenIndex]. A negative
        /// index gives false. Any error, such as an exited process or an index past the end, is
        /// logged and gives true.
        /// </summary>
        private static bool BelongToScreenByIndex(int pid, int allScreenIndex, IntPtr? handle = null, string caller = "")
        {
            if (allScreenIndex >= 0)
            {
                try
                {
                    if (handle == null)
                    {
                        var process = Process.GetProcessById(pid);
                        handle = process.MainWindowHandle;
                    }
                    // handle is either the one passed in or the process's main window handle.
                    var processScreen = Screen.FromHandle((IntPtr)handle);
                    //  get the selected screen
                    var screen = Screen.AllScreens[allScreenIndex];
                    // The two screens are compared by their GetHashCode values.
                    return screen.GetHashCode() == processScreen.GetHashCode();
                }
                catch (Exception ex)
                {
                    _log.Error($"BelongToScreenByIndex called from {caller}", ex);
                    return true;
                }
            }

            return false;
        }

        private static int GetScreenInfoIndexByScreenID(string screenID)
        {
            // Linear search that returns the first position whose ScreenID matches.
            int indexer = 0;
            foreach (var screenInfo in _screenInfoList)
            {
                if (screenInfo.ScreenID == screenID)
                {
                    return indexer;
                }
                indexer++;
            }
            // A missing ID throws rather than returning -1, so callers must handle the exception.
            throw new Exception(string.Format(ExceptionMessagesDesktopConstants.ScreenIDNotExist, screenID));
        }

        private static ScreenInfo1 GetScreenInfoByScreenID(string screenID)
        {
            int index = GetScreenInfoIndexByScreenID(screenID);
            // Throws the same exception when screenID is not in the list.
            return _screenInfoList[index];
        }

        //just an indicator to check if the app is running and update ApplicationInfo accordingly
        private static void AddRunningApps()
        {
            foreach (var screenAppData in _screenAppDataList)
            {
                var apps = screenAppData.ApplicationsData;
                // The list reference is copied into a local variable so it can be passed by ref.
                AddScreenAppRunning(ref apps, screenAppData.ScreenInfo.ScreenID);
            }
        }

        /// <summary>
        /// For each screen, an app with a PID is kept and its title refreshed only if its process
        /// still exists on its screen. Otherwise an unassigned app (null ID) is removed, while an
        /// assigned one keeps its entry with PID and Title cleared. An app with neither PID nor ID
        /// is removed unless it is last in the list.
        /// </summary>
        private static void ClearNotRunningApps()
        {
            int counter = 0;
            foreach (var screenAppData in _screenAppDataList)
            {
                // counter restarts for each screen, because it is compared with that screen's own
                // list size.
                counter = 0;
                var apps = screenAppData.ApplicationsData;
                var processA = new List<ApplicationInfo>();

                foreach (var app in apps)
                {
                    //  app without Assigned ID  but with screen ID (was unloaded  from visual part but was running)
                    if (app.PID != null)
                    {
                        // BelongToScreen is skipped when the process no longer exists, because of
                        // || short-circuiting.
                        if (!ProcessExists(app.PID.Value) || !BelongToScreen(app.PID.Value, app.ScreenID, null, "ClearNotRunningApps"))
                        {
                            if (app.ID == null)
                            {
                                processA.Add(app);
                            }
                            else
                            {
                                app.PID = null;
                                app.Title = string.Empty;
                            }
                        }
                        else
                        {
                            // The process is alive and on its screen, so its current main window
                            // title replaces the stored one.
                            var process = Process.GetProcessById(app.PID.Value);
                            app.Title = process.MainWindowTitle;
                        }
                    }
                    else
                    {
                        if (app.ID == null)
                        {
                            //  we need to let last browser be — it is loaded Playlist Manager, which can't have Assigned id
                            if (counter + 1 < apps.Count)
                            {
                                // With 3 apps, positions 0 and 1 pass 1 < 3 and 2 < 3 and are
                                // removed; position 2 fails 3 < 3 and is kept.
                                processA.Add(app);
                            }
                            else
                            {
                                app.FullPath = GeneralConstants.FUL_PATH_DEFAULT_TEXT;
                                //  in this way we can specify the source image stub file
                                app.Parameters = null;
                            }
                        }
                    }
                    counter++;
                }
                // Removal happens after the loop, because changing the list inside foreach would
                // throw InvalidOperationException.
                foreach (var app in processA)
                {
                    apps.Remove(app);
                }
            }
        }

        private static void FillMyRegisteredScreens()
        {
            // Replaces the cached set of registered screens with a fresh result from
            // GetActualScreens.
            _myRegisteredScreens = GetActualScreens();
        }

        /// <summary>
        /// Returns the first regex match in fullPathScreen without its final character, so a match
        /// of n characters gives n - 1. When there is no match, Value is empty and Substring(0, -1)
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        private static string GetDisplayName(string fullPathScreen)
        {
            string patternForGettingClearDisplayName = GeneralConstants.PatternForGettingClearDisplayName;

            var regexDeviceName = new Regex(patternForGettingClearDisplayName);
            var matchDeviceName = regexDeviceName.Match(fullPathScreen);
            var deviceNameResult = matchDeviceName.Value.Substring(0, matchDeviceName.Value.Length - 1);

            return deviceNameResult;
        }

        #endregion Helpers
    }
}
