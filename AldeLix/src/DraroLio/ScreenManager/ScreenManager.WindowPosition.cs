/*
 * Finds, places and keeps application windows on the monitors they are assigned to, using Win32
 * window calls through Win32ApiHelper and the WinForms Screen list. GetAllRelevantRunningProcesses
 * rebuilds the shared _processesData list by mapping each windowed process, and each Chrome
 * window, to a configured screen. OpenWindowAccordingToSettings moves and shows a freshly started
 * window, and EnsureWindowIsOnCorrectScreen then checks it again, either once after a delay or
 * through a cancellable watcher kept per handle in _screenWatchers. The remaining helpers resolve
 * screen indexes, match new processes and Chrome windows to what existed before a launch, fetch
 * web page titles into _webTitlesCache, and lower the image resolution of non-fullscreen screens.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using log4net;
using AldeLix.Constants;
using AldeLix.Helpers;
using AldeLix.DraroLio;
using AldeLix.DraroLio.Data_management;
using AldeLix.DraroLio.Info_classes;
using AldeLix.DraroLio.Util;
using Zenlelin.Domain.Core.Constants.Desktop;

namespace AldeLix.DraroLio.ScreenManager
{
    public static partial class ScreenManager
    {
        // SWP_SHOWWINDOW | SWP_NOZORDER
        private const int WindowPosShowFlags = 0x0040 | 0x0004;
        // SWP_SHOWWINDOW | SWP_NOZORDER | SWP_NOSIZE
        private const int WindowPosShowNoSizeFlags = WindowPosShowFlags | 0x0001;

        /// <summary>
        /// ShowWindow commands: 3 maximizes, 5 shows in the current size and position, and 9
        /// restores a minimized or maximized window.
        /// </summary>
        private const int ShowCmdMaximize = 3;
        private const int ShowCmdShow = 5;
        private const int ShowCmdRestore = 9;

        /// <summary>
        /// Replaces _processesData with a fresh list on every call, so callers see only processes
        /// found in this scan; any process without a main window handle is left out.
        /// </summary>
        private static void GetAllRelevantRunningProcesses()
        {
            _processesData = new List<ProcessInfo>();

            var processes = Process.GetProcesses();

            foreach (var p in processes)
            {
                // The current process is never listed.
                if (p.Id == Process.GetCurrentProcess().Id) continue;

                // For PowerPoint viewer processes the parent id is looked up but not used here; a
                // failure, such as access denied, is only logged and the process is still
                // considered.
                if (p.ProcessName == "PPTVIEW")
                {
                    try
                    {
                        GetParentProcessId(p);
                    }
                    catch (Exception ex)
                    {
                        _log.InfoFormat("Exception in GetAllRelevantRunningProcesses: {0}", ex.Message);
                    }
                }

                if (p.ProcessName == "iexplore" && string.IsNullOrEmpty(p.MainWindowTitle))
                    continue;//Don't add to list - no need

                // Stays null when no entry in Screen.AllScreens has the window's device name; if
                // several match, the last index wins.
                int? screenId = default(int?);
                if (p.MainWindowHandle != IntPtr.Zero)
                {
                    var currentProcessScreen = Screen.FromHandle(p.MainWindowHandle);
                    var allScreens = Screen.AllScreens;
                    for (var i = 0; i < allScreens.Length; i++)
                    {
                        if (currentProcessScreen.DeviceName == allScreens[i].DeviceName)
                            screenId = i;
                    }

                    // An entry in ProcScreenOverride for this process id takes precedence over the
                    // screen derived from the window's monitor through the repository.
                    var screenUniqeId = ProcScreenOverride?.ContainsKey(p.Id) == true ? ProcScreenOverride[p.Id] :
                        _unitOfWork.ScreensRepository.GetIDByScreenUniqueID(
                            IdentifyScreens.GetUniqueIdByScreenName(currentProcessScreen.DeviceName));
                    var screenName = _unitOfWork.ScreensRepository.GetScreenNamebyID(screenUniqeId);
                    var path = "";
                    // MainModule can throw for processes this one may not inspect; the path then
                    // stays empty, which keeps such a process out of the non-Chrome branch below.
                    try
                    {
                        path = p.MainModule.FileName;
                    }
                    catch (Exception ex)
                    {
                        path = "";
                        _log.InfoFormat("Exception in GetAllRelevantRunningProcesses: {0}", ex.Message);
                    }

                    // Chrome-based processes can own several top-level windows on different
                    // screens, so each window becomes its own ProcessInfo with its own handle
                    // instead of the process's single main window.
                    if (p.ProcessName == "chrome" || p.ProcessName == "ZENLELINChromeLauncher")
                    {
                        var allScreensWithId = _screenInfoList.Where(s => s.ScreenID != null);

                        Dictionary<IntPtr, string> openWindowsFromPID = GetOpenWindowsFromPID(p.Id);

                        var wndScreenHashDic = openWindowsFromPID.Keys.ToDictionary(x => x,
                            y => Screen.FromHandle(y).GetHashCode());

                        // ToDictionary throws if two configured screens share a ScreenID; each
                        // value is the hash code of the Screen at that screen's
                        // WindowsScreenIndex.
                        var scrHashDic =
                            allScreensWithId.ToDictionary(x => x.ScreenID, y => Screen.AllScreens[y.WindowsScreenIndex].GetHashCode());
                        foreach (var wnd in openWindowsFromPID.Keys)
                        {
                            // The launcher's own control window is not a content window and is
                            // skipped.
                            if (openWindowsFromPID[wnd] == "Control ZENLELINChromeLauncher")
                                continue;
                            // A window is tied to a configured screen when the hash code of its
                            // Screen equals that screen's; windows on unconfigured monitors are
                            // dropped.
                            var scr = allScreensWithId.FirstOrDefault(s => scrHashDic[s.ScreenID] == wndScreenHashDic[wnd]);
                            if (scr != null)
                            {
                                _processesData.Add(new ProcessInfo(p.Id, p.ProcessName, openWindowsFromPID[wnd],
                                    path, scr.Name, scr.ScreenID, scr.WindowsScreenIndex, wnd));
                            }
                        }
                    }
                    else if (p.MainWindowTitle != null && path != "")
                    {
                        // Non-Chrome processes are recorded with a null window handle, the
                        // monitor-derived index and the database screen id and name.
                        _processesData.Add(new ProcessInfo(p.Id, p.ProcessName, p.MainWindowTitle, path, screenName,
                            screenUniqeId, screenId, null));
                    }
                }
            }
        }

        /// <summary>
        /// With windowStateMaximized the window is placed at the screen's scaled bounds and
        /// maximized; otherwise it is moved to the scaled bounds' origin without resizing and shown
        /// normally. windowHandle receives the PotPlayer player window when one is found.
        /// </summary>
        private static void OpenWindowAccordingToSettings(IntPtr handle, ScreenInfo1 scr, Guid uniqeLogGuid,
            Process myProcess, ref IntPtr? windowHandle, bool windowStateMaximized = true)
        {
            if (windowStateMaximized)
            {
                _log.Info(
                    $@"SPECIAL LOG {uniqeLogGuid}: Open maximized. Handle is {handle}. Screen X = {scr.ScreenBounds.X}. Screen Y = {scr.ScreenBounds.Y}.");
                // PotPlayer's player window may not exist yet when the process starts, so it is
                // polled: up to 20 tries, 100 ms apart plus the input-idle wait, looking for a
                // title ending in " - PotPlayer" or " Daum PotPlayer".
                if (myProcess.ProcessName.StartsWith("PotPlayerMini"))
                {
                    try
                    {
                        KeyValuePair<IntPtr, string> PotPlayerWindow;
                        var triesCount = 0;
                        do
                        {
                            Thread.Sleep(100);

                            myProcess.WaitForInputIdle();
                            PotPlayerWindow =
                                GetOpenWindowsFromPID(myProcess.Id)
                                    .FirstOrDefault(
                                        w =>
                                            w.Value.EndsWith(" - PotPlayer") || w.Value.EndsWith(" Daum PotPlayer"));
                            triesCount++;
                        } while (PotPlayerWindow.Key == IntPtr.Zero && triesCount < 20);

                        // After 20 tries the search widens to any title ending in "PotPlayer", and
                        // as a last resort falls back to the handle and main title passed in.
                        if (triesCount == 20)
                        {
                            _log.WarnFormat(
                                "20 iterations for GetOpenWindowsFromPID loop. Trying to find main player window without param of the media file.");

                            PotPlayerWindow =
                                GetOpenWindowsFromPID(myProcess.Id)
                                    .FirstOrDefault(
                                        w =>
                                            w.Value.EndsWith("PotPlayer"));

                            if (PotPlayerWindow.Key == IntPtr.Zero)
                            {
                                _log.WarnFormat("Applying support for old pot player versions.");
                                PotPlayerWindow = new KeyValuePair<IntPtr, string>(handle,
                                    myProcess.MainWindowTitle);
                            }
                        }

                        // Exceptions while searching or moving are logged and do not stop the
                        // general placement below.
                        windowHandle = PotPlayerWindow.Key;
                        SetWindowPosition(windowHandle.Value, scr.ScaledBounds, WindowPosShowFlags);
                    }
                    catch (Exception ex)
                    {
                        _log.ErrorFormat(
                            "Cannot apply SetWindowPos on PotPlayer windows. Exception: {0}.", ex.Message);
                    }
                }

                // The passed handle is positioned in every maximized case, PotPlayer included,
                // using the DPI-scaled bounds.
                var result = SetWindowPosition(handle, scr.ScaledBounds, WindowPosShowFlags);
                if (!result)
                {
                    int errorCode = Marshal.GetLastWin32Error();
                    _log.Error("The last Win32 Error was: " + errorCode.ToString());
                }

                _log.Info(String.Format("result is {0} and error is: ", result) +
                          Marshal.GetLastWin32Error().ToString());

                Win32ApiHelper.ShowWindowAsync(handle, ShowCmdMaximize);
                // The PowerPoint launcher is maximized and then restored, leaving it in its normal
                // state on the target screen.
                if (myProcess.ProcessName.StartsWith("ZENLELINPowerPointlauncher"))
                    Win32ApiHelper.ShowWindowAsync(handle, ShowCmdRestore);
            }
            else
            {
                _log.Error(
                    $@"SPECIAL LOG {uniqeLogGuid}: Open normal. Handle is {handle}. Screen X = {scr.ScreenBounds.X}. Screen Y = {scr.ScreenBounds.Y}.");
                SetWindowPosition(handle, scr.ScaledBounds, WindowPosShowNoSizeFlags);

                Win32ApiHelper.ShowWindowAsync(handle, ShowCmdShow);
            }
        }

        /// <summary>
        /// Sends the window to the unscaled screen bounds once more if its left edge differs from
        /// the screen's X, then hands over to a longer background check; the method returns without
        /// awaiting either path.
        /// </summary>
        private static async void EnsureWindowIsOnCorrectScreen(IntPtr handle, ScreenInfo1 scr,
            string processName, bool windowStateMaximized)
        {
            var rect = new MonitorInfo.RECT();
            Win32ApiHelper.GetWindowRect(handle, ref rect);

            if (scr.ScreenBounds.X != rect.left)
            {
                _log.Info($@"Application is still at {rect.left}, trying to send it once again...");
                SetWindowPosition(handle, scr.ScreenBounds, WindowPosShowFlags);
            }
            
            // Only processes named "pcsws", case-insensitively, get the repeated watcher; all
            // others get a single delayed re-check.
            if (string.Equals(processName, "pcsws", StringComparison.OrdinalIgnoreCase))
            {
                // Keep watching the window for a while and send it back whenever it leaves its screen.
                WatchWindowPosition(handle, scr, processName, windowStateMaximized);
                return;
            }

            // long operations may take a long time so this job is running in the background
            Task.Run(() => SendAppToCorrectScreenIfNeededAsync(handle, scr.ScreenBounds, processName));
        }

        /// <summary>
        /// Starts a background watcher for the handle; a zero handle is ignored.
        /// </summary>
        private static void WatchWindowPosition(IntPtr handle, ScreenInfo1 scr, string processName,
            bool windowStateMaximized)
        {
            if (handle == IntPtr.Zero)
                return;

            var watcher = new CancellationTokenSource();

            // Keeps one watcher per handle: registering again cancels the previous watcher's token
            // source and replaces it, so the older loop ends at its next delay.
            _screenWatchers.AddOrUpdate(handle, watcher, (_, existingWatchers) =>
            {
                existingWatchers.Cancel();
                return watcher;
            });

            // Not awaiting so it will run in background
            Task.Run(() => WatchWindowPositionAsync(handle, scr, processName, windowStateMaximized, watcher));
        }

        /// <summary>
        /// Loops until the correction count reaches MaxScreenWatchCorrections,
        /// ScreenWatchDurationMs has elapsed, the handle no longer belongs to the same process, or
        /// the watcher is cancelled. An owner id of 0 at the start means the handle is invalid, and
        /// the loop never runs.
        /// </summary>
        private static async Task WatchWindowPositionAsync(IntPtr handle, ScreenInfo1 scr, string processName,
            bool windowStateMaximized, CancellationTokenSource watcher)
        {
            int corrections = 0;
            var stopwatch = Stopwatch.StartNew();
            try
            {
                Win32ApiHelper.GetWindowThreadProcessId(handle, out uint ownerProcessId);

                while (ownerProcessId != 0 && corrections < MaxScreenWatchCorrections &&
                       stopwatch.ElapsedMilliseconds < ScreenWatchDurationMs)
                {
                    // Cancellation surfaces here as OperationCanceledException, which is caught
                    // silently below.
                    await Task.Delay(ScreenWatchIntervalMs, watcher.Token);

                    Win32ApiHelper.GetWindowThreadProcessId(handle, out uint currentOwnerProcessId);

                    if (currentOwnerProcessId != ownerProcessId)
                    {
                        break; // Invalid window handle
                    }

                    // Hidden or minimized windows are not moved, but the checks go on until a
                    // limit is reached.
                    if (!Win32ApiHelper.IsWindowVisible(handle) || Win32ApiHelper.IsIconic(handle))
                    {
                        continue;
                    }

                    Screen currentScreen = Screen.FromHandle(handle);

                    // The window counts as placed when its monitor's top-left corner equals the
                    // target screen's top-left, whatever its exact position inside that monitor.
                    if (currentScreen.Bounds.Location == scr.ScreenBounds.Location)
                    {
                        continue;
                    }

                    // Window was found in the wrong screen. Fixing it.
                    corrections++;

                    _log.WarnFormat("Window {0} of '{1}' was found on screen {2} {3} ms after it was sent to screen {4}. " +
                                    "Sending it to its screen again (attempt {5}).", handle, processName,
                        currentScreen.DeviceName, stopwatch.ElapsedMilliseconds, scr.WindowsName, corrections);

                    // Maximized windows are resized to the full screen bounds and maximized again;
                    // normal windows are only moved to the screen origin, keeping their size.
                    if (windowStateMaximized)
                    {
                        SetWindowPosition(handle, scr.ScreenBounds, WindowPosShowFlags);
                        Win32ApiHelper.ShowWindowAsync(handle, ShowCmdMaximize);
                    }
                    else
                    {
                        SetWindowPosition(handle, scr.ScreenBounds, WindowPosShowNoSizeFlags);
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // Other failures, for example from Win32 or Screen calls, are logged and end the
                // watcher.
                _log.Error(ex);
            }
            finally
            {
                ((ICollection<KeyValuePair<IntPtr, CancellationTokenSource>>)_screenWatchers)
                    .Remove(new KeyValuePair<IntPtr, CancellationTokenSource>(handle, watcher));

                // The pair-based Remove above deletes the entry only while it still holds this
                // watcher, so a newer watcher registered for the same handle is left in place.
                if (corrections > 0)
                {
                    _log.InfoFormat("Window {0} of '{1}' was sent back to screen {2} {3} time(s) during the first {4} ms.",
                        handle, processName, scr.WindowsName, corrections, stopwatch.ElapsedMilliseconds);
                }
            }
        }

        /// <summary>
        /// Moves and resizes every top-level window of the process to the screen bounds, not only
        /// the main window.
        /// </summary>
        private static void MoveLogicityWindowsToScreen(Process myProcess, ScreenInfo1 scr)
        {
            // Without sleep(500) logicity doesn't change its windows location
            System.Threading.Thread.Sleep(500);
            var handles = GetOpenWindowsFromPID(myProcess.Id).Keys;
            foreach (var handle in handles)
            {
                SetWindowPosition(handle, scr.ScreenBounds, WindowPosShowFlags);
            }
        }

        /// <summary>
        /// Calls SetWindowPos with 0 as the insert-after handle; every flag set used here includes
        /// SWP_NOZORDER, so that argument is ignored. Returns the call's success flag.
        /// </summary>
        private static bool SetWindowPosition(IntPtr handle, Rectangle rectangle, int flags = WindowPosShowFlags)
        {
            return Win32ApiHelper.SetWindowPos(handle, 0, rectangle.X, rectangle.Y, rectangle.Width,
                rectangle.Height, flags);
        }

        /// <summary>
        /// Proceeds when a window handle was obtained, and always for a process named
        /// "Synergy1000", even without a handle.
        /// </summary>
        private static bool ShouldContinueOperation(IntPtr handle, Process myProcess)
        {
            return !handle.Equals(IntPtr.Zero) || myProcess.ProcessName == "Synergy1000";
        }

        /// <summary>
        /// Runs after a 2-second delay. The PowerPoint launcher waits 3 more seconds and is then
        /// checked up to 20 times, 500 ms apart (about 15 seconds at most); only the first check
        /// that moves it also maximizes it. Any other process is checked once.
        /// </summary>
        private static async Task SendAppToCorrectScreenIfNeededAsync(IntPtr handle, Rectangle bounds, string processName)
        {
            try
            {
                // quick apps need to be sent twice. First time porgram opens and the second time to maximized mode after opening it and 
                // having it in the clackground. At first the program is in its 'power' feature mode and the second time is sent from
                // the logic for the quick apps 

                await Task.Delay(2000);

                _log.Info("Delayed task triggered");

                const int maxAttempts = 20;
                if (processName == "ZENLELINPowerPointlauncher")
                {
                    await Task.Delay(3000);
                    for (var i = 0; i < maxAttempts; i++)
                    {
                        _log.Info($@"Delayed task attempt to send PPT to correct screen: {i}");

                        // A false result only means the left edge already matched, so the loop
                        // keeps checking in case the window drifts later.
                        if (ChangeWindowPostitonIfNeeded(handle, bounds))
                        {
                            Win32ApiHelper.ShowWindowAsync(handle, ShowCmdMaximize);
                            break;
                        }

                        await Task.Delay(500);
                    }
                }
                else
                    ChangeWindowPostitonIfNeeded(handle, bounds);

            }
            catch (Exception e)
            {
                // Errors are logged only; the task is not awaited, so nothing else would observe
                // them.
                _log.Error(e);
            }
        }

        /// <summary>
        /// Compares only the window's left edge with bounds.X. For example, a window at left 0 with
        /// target X 1920 is moved to the full bounds and true is returned. True means a move was
        /// issued, not that it took effect; the second GetWindowRect is used only for logging.
        /// </summary>
        private static bool ChangeWindowPostitonIfNeeded(IntPtr hwnd, Rectangle bounds)
        {
            var rect = new MonitorInfo.RECT();
            Win32ApiHelper.GetWindowRect(hwnd, ref rect);
            if (bounds.X != rect.left)
            {
                _log.Info($@"rect.left: {rect.left}");
                SetWindowPosition(hwnd, bounds, WindowPosShowFlags);
                Win32ApiHelper.GetWindowRect(hwnd, ref rect);
                _log.Info($@"rect.left after setWindowPos: {rect.left}");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Throws NullReferenceException carrying "Process &lt;pid&gt; is not running!" when pid is
        /// null or no running process has that id; it returns normally only when the process is
        /// found.
        /// </summary>
        private static void CheckProcessExist(int? pid)
        {
            var ProcessIsFound = true;
            var processes = Process.GetProcesses();
            if (pid != null)
            {
                for (int i = 0; i < processes.Length; i++)
                {
                    if (processes[i].Id == pid)
                    {
                        ProcessIsFound = false;
                        break;
                    }
                }
            }

            if (ProcessIsFound)
            {
                String msg = "Process " + pid.ToString() + " is not running!";
                throw new NullReferenceException(msg);
            }
        }

        /// <summary>
        /// Maps a database screen id to its index in Screen.AllScreens through the stored unique id
        /// and the device name, returning -1 when no screen matches.
        /// </summary>
        private static int GetAllScreensIndexByScreenId(string screenID)
        {
            var screenUniqeID = _unitOfWork.ScreensRepository.GetScreenUniqueIDByID(screenID);
            var deviceName = IdentifyScreens.GetScreenNameByUniqueId(screenUniqeID);

            for (var i = 0; i < Screen.AllScreens.Length; i++)
            {
                // Cuts the WinForms device name at the first space or NUL character, since the
                // name may carry trailing padding.
                int j = 0;
                while (j < Screen.AllScreens[i].DeviceName.Length &&
                       Screen.AllScreens[i].DeviceName[j] != ' ' && Screen.AllScreens[i].DeviceName[j] != 0) j++;

                var allScreensDeviceName = Screen.AllScreens[i].DeviceName.Substring(0, j);
                _log.InfoFormat("GetAllScreensIndexByScreenId({0}) allScreensDeviceName: {1} deviceName: {2}", screenID,
                    allScreensDeviceName, deviceName);

                // deviceName must be at least 13 characters or Substring throws. Example: for
                // "\\.\DISPLAY1\Monitor0" the first 13 characters are "\\.\DISPLAY1\", which
                // contains "\\.\DISPLAY1" and has '\' at index 12, so it matches;
                // "\\.\DISPLAY10..." fails both tests against "\\.\DISPLAY1".
                var devName = deviceName.Substring(0, 13);
                _log.InfoFormat("allScreensDeviceName: {0} deviceName: {1}", allScreensDeviceName, deviceName);
                if ((deviceName.Contains(allScreensDeviceName) && deviceName[12] == '\\') || devName == allScreensDeviceName)
                {
                    _log.InfoFormat("GetAllScreensIndexByScreenId(screenID = {0}) : WindowsScreenIndex = {1}", screenID,
                        i);
                    return i;
                }
            }

            _log.FatalFormat("GetAllScreensIndexByScreenId: Cannot find WindowsScreenIndex for screenID: {0} returning {1}", screenID, -1);
            return -1;
        }

        private static string GetPageTitle(string url, bool secured = true)
        {
            if (_webTitlesCache.ContainsKey(url))
                return _webTitlesCache[url];

            string title = string.Empty;
            try
            {
                string surl = null;
                // A url already starting with "http" or "file", in any case, is used as given.
                if (!url.ToLower().StartsWith("http") && !url.ToLower().StartsWith("file"))
                    surl = string.Format("http{0}://{1}", secured ? "s" : string.Empty, url);
                else
                    surl = url;

                var webRequest = WebRequest.Create(surl) as HttpWebRequest;
                var webResponse = webRequest.GetResponse() as HttpWebResponse;

                using (var stream = webResponse.GetResponseStream())
                {
                    // Two patterns cover a title tag with attributes and a bare one; the first
                    // capture is trimmed of surrounding whitespace.
                    Regex regex = new Regex(@"<title [^>]*?>\s*(.+?)\s*</title>", RegexOptions.Compiled | RegexOptions.IgnoreCase);
                    Regex regex2 = new Regex(@"<title>\s*(.+?)\s*</title>", RegexOptions.Compiled | RegexOptions.IgnoreCase);

                    const int bufferSize = 8092;

                    var buffer = new byte[bufferSize];
                    var sourceCode = "";
                    var readCount = 0;
                    // Each chunk is decoded and appended, and both patterns are rerun over the
                    // whole text so far; reading ends at the first match, at "</head>", or at the
                    // end of the stream, so the full body is rarely downloaded.
                    while ((readCount = stream.Read(buffer, 0, bufferSize)) > 0)
                    {
                        sourceCode += Encoding.UTF8.GetString(buffer, 0, readCount);

                        var match = regex.Match(sourceCode);
                        var match2 = regex2.Match(sourceCode);

                        if (match.Success)
                        {
                            title = match.Groups[1].Value.ToString();
                            break;

                        }
                        else if (match2.Success)
                        {
                            title = match2.Groups[1].Value.ToString();
                            break;
                        }
                        else if (sourceCode.Contains("</head>"))
                        {
                            // Save time.
                            break;
                        }
                    }
                }
            }
            catch
            {

                // When even the plain http attempt fails, an empty title is returned and not
                // cached, so a later call tries again.
                if (secured)
                    return GetPageTitle(url, false);

                return title;

            }

            // An empty title is cached too when the page was read but had no title tag.
            _webTitlesCache[url] = title;
            return title;
        }

        /// <summary>
        /// Replaces process with the new window-owning process when one appears. New processes of
        /// that name without a main window, not present in the pre-start snapshot, are taken as
        /// child processes, and their parent is accepted if it has the same name and a main window
        /// absent from the snapshot and from existingHwnd.
        /// </summary>
        private static void UpdateStartedProcess(string processName, ref Process process, Dictionary<int, IntPtr> browserProcessesIDsHwndBeforeStart, List<IntPtr> existingHwnd = null)
        {
            bool windowFound = false;
            var waitWatch = Stopwatch.StartNew();
            // Polls every 10 ms until a new process with a matching parent window is found, or
            // for at most NoWindowTimeoutMs; then the process is left as it was.
            while (!windowFound && waitWatch.ElapsedMilliseconds < NoWindowTimeoutMs)
            {
                var processesBeforeStart = Process.GetProcessesByName(processName)?
                    .Where(pr => !browserProcessesIDsHwndBeforeStart.ContainsKey(pr.Id) && pr.MainWindowHandle == IntPtr.Zero)?.ToList();

                if (processesBeforeStart?.Any() == true)
                {
                    foreach (var proc in processesBeforeStart)
                    {
                        try
                        {
                            // The parent lookup or the process can fail, for example when a
                            // short-lived child has already exited; such failures are swallowed
                            // and the next candidate is tried.
                            var process1 = Process.GetProcessById(GetParentProcessId(proc));
                            if (process1.ProcessName == processName && process1.MainWindowHandle != IntPtr.Zero &&
                                !browserProcessesIDsHwndBeforeStart.ContainsValue(process1.MainWindowHandle))
                            {
                                if (existingHwnd != null && existingHwnd.Contains(process1.MainWindowHandle))
                                    continue;

                                process = process1;
                                windowFound = true;
                                break;
                            }
                            else
                                continue;
                        }
                        catch
                        {
                        }
                    }
                }
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Snapshots each running process of that name as id to main window handle, zero for
        /// windowless ones; this is the shape UpdateStartedProcess takes as its pre-start baseline.
        /// Returns an empty dictionary when none are running.
        /// </summary>
        private static Dictionary<int, IntPtr> GetProcessesIDsWithHwndByName(string processName)
        {
            Dictionary<int, IntPtr> openedProcessesWithHwnd = new Dictionary<int, IntPtr>();

            var openedProcesses = Process.GetProcessesByName(processName);
            if (openedProcesses.Length != 0)
            {
                openedProcessesWithHwnd = openedProcesses.ToDictionary(pr => pr.Id, pr => pr.MainWindowHandle);
            }

            return openedProcessesWithHwnd;
        }

        /// <summary>
        /// Picks which Chrome window belongs to the app and returns IntPtr.Zero when myapp or its
        /// process is null. The process is looked up again so that its current main window title is
        /// read.
        /// </summary>
        private static IntPtr GetChromeWindowHandle(ApplicationInfo myapp, string screenId, Dictionary<IntPtr, string> windows, out string titleFromWebRet)
        {
            string titleFromWeb = null;
            titleFromWebRet = null;
            IntPtr hWnd = default(IntPtr);
            if (myapp != null && myapp.proc != null)
            {
                Process proc = Process.GetProcessById(myapp.proc.Id);
                titleFromWeb = proc.MainWindowTitle;
                if (string.IsNullOrEmpty(titleFromWeb))
                {
                    titleFromWebRet = titleFromWeb;
                }

                IEnumerable<IntPtr> hWndOrderedPotentialMatch;
                // Without a usable title, every window except the restore-pages prompt is a
                // candidate, in dictionary order; otherwise only windows whose title equals it
                // exactly.
                if (string.IsNullOrEmpty(titleFromWeb) || titleFromWeb.Contains(GeneralConstants.UntitleWindowTitle))
                {
                    var unknownTitles = windows.Keys.Where(h => windows[h] != GeneralConstants.RestorePagesWindowTitle).ToList();
                    hWndOrderedPotentialMatch = unknownTitles; // force initial chrome window to be the first one.
                }
                else
                {
                    hWndOrderedPotentialMatch = windows.Keys.Where(h => windows[h] == titleFromWeb);
                }

                // UsedChromeProcessesForSeveralScreens remembers windows already handed out, so
                // several screens showing the same page get different windows. It is cleared when
                // its first entry's title does not contain the current title, or when none of its
                // handles is among the current windows.
                var listOfUsedChromeProcesses = !UsedChromeProcessesForSeveralScreens.Any() ? new KeyValuePair<IntPtr, string>() : UsedChromeProcessesForSeveralScreens.First();
                if (UsedChromeProcessesForSeveralScreens.Any() && (!listOfUsedChromeProcesses.Value.Contains(titleFromWeb) ||
                                                                   !UsedChromeProcessesForSeveralScreens.Keys.Intersect(windows.Keys).Any()))
                {
                    UsedChromeProcessesForSeveralScreens = new Dictionary<IntPtr, string>();
                }

                // Example: windows A and B are both titled "Dashboard". The first call returns A
                // and records it; a second call keeps the record, because the title matches and A
                // is still open, and returns B. When no candidate is left, IntPtr.Zero is returned
                // and also recorded.
                hWnd = hWndOrderedPotentialMatch.FirstOrDefault(h => !UsedChromeProcessesForSeveralScreens.Keys.Contains(h));

                UsedChromeProcessesForSeveralScreens[hWnd] = titleFromWeb;
            }

            return hWnd;
        }

        /// <summary>
        /// Sets the lowered image resolution from DesktopConstants on every screen except the one
        /// with fullScreenId; that screen's values are left unchanged.
        /// </summary>
        private static void DecreaseResolutionForScreensExceptFullScreen(string fullScreenId)
        {
            var screensToDecreaseResolution = ScreenInfoList.Where(screen => screen.ScreenID != fullScreenId).ToList();
            screensToDecreaseResolution.ForEach(screen =>
            {
                screen.ImageResolutionHeight = DesktopConstants.LoweredImageResolutionHeight;
                screen.ImageResolutionWidth = DesktopConstants.LoweredImageResolutionWidth;
            });
        }

        /// <summary>
        /// Both kill overloads forward the process id and the window handle to the two-argument
        /// killProcess.
        /// </summary>
        public static void killProcess(ProcessInfo processInfo)
        {
            int? PID = processInfo.PID;
            IntPtr? hwnd = processInfo.WindowHandle;
            killProcess(PID, hwnd);
        }

        public static void KillProcess(ApplicationInfo appInfo)
        {
            killProcess(appInfo.PID, appInfo.Hwnd);
        }

        /// <summary>
        /// Environment.TickCount is a signed 32-bit count of milliseconds since system start, so
        /// 3,600,000 gives 60 minutes, and the value turns negative after about 24.9 days of
        /// uptime.
        /// </summary>
        private static int UpTimeMinutes()
        {
            return (int)TimeSpan.FromMilliseconds(Environment.TickCount).TotalMinutes;
        }

        /// <summary>
        /// Returns null when the screen list is null or no screen is marked primary.
        /// </summary>
        private static ScreenInfo1 GetMainScreen()
        {
            return _screenInfoList?.FirstOrDefault(s => s.IsPrimaryScreen);
        }
    }
}
