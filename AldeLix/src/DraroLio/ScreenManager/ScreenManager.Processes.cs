/*
 * Keeps the screen list and the desktop processes shown on those screens in step. The screen
 * refresh merges three sources: the current in-memory list, the screen records stored in the
 * database, and the monitors known to SynchService. That merged list is then written back through
 * the repository. StartProcess launches an application with arguments chosen by its path. It
 * returns an ExecProcess that wraps the process it ends up tracking. SendWindowToScreen polls a
 * process by id until it has a main window, then moves that window onto a given screen. Several
 * static locks serialize the refresh, VLC starts, launcher starts and launcher window placement.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using DisplayDevInformation;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.Enumerations;
using Zenlelin.Domain.Core.ViewModels.PlaylistViewModels;
using Zenlelin.Domain.Core.ViewModels.PlaylistViewModels.PlaylistItemViewModels.PlaylistItemLinkViewModel;
using AldeLix.Constants;
using AldeLix.Helpers;
using AldeLix.DraroLio.Data_management;
using AldeLix.DraroLio.Info_classes;
using AldeLix.DraroLio.Util;
using AldeLix.Services.Singletones;
using AldeLix.Services.UIworkers;
using Zenlelin.Domain.Core.Constants.Desktop;
using Newtonsoft.Json;
using Process = System.Diagnostics.Process;
using Monitor = Zenlelin.Domain.Core.Entities.Monitor;
using SHDocVw;
using Zenlelin.Domain.Core.Constants;
using File = System.IO.File;

namespace AldeLix.DraroLio.ScreenManager
{
    public static partial class ScreenManager
    {
        /// <summary>
        /// Waits 2 s, then rebuilds each entry of ScreenInfoList from the matching database record
        /// and synchronized monitor. Entries with no database record are handed to
        /// DeleteObsoleteScreens. They are then appended to _screenInfoList, and the whole list is
        /// stored in one repository call.
        /// </summary>
        public static void RefreshScreensInfoListWithSynchData()
        {
            Thread.Sleep(2000);
            if (ScreenInfoList == null)
                return;
            // These Where queries are deferred, so each FirstOrDefault below filters
            // _screenInfoList again at the moment it runs. A null field gives an empty sequence
            // instead.
            IEnumerable<ScreenInfo1> currentScreens = _screenInfoList?.Where(s => s.IsSynchronized) ?? new List<ScreenInfo1>();
            IEnumerable<ScreenInfo1> currentSimScreens = _screenInfoList?.Where(s => s.SimplifiedSplashIsOpen) ?? new List<ScreenInfo1>();
            List<ScreenInfo1> screenInfoAlreadyInDB = _unitOfWork.ScreensRepository.GetAllScreensFromDB();
            List<Monitor> synchronizedScreens = SynchService.Instance.SynchronizedScreens;
            List<ScreenInfo1> notSynchonizedScreenInfo = new List<ScreenInfo1>();
            foreach (ScreenInfo1 actualScreen in ScreenInfoList)
            {
                ScreenInfo1 screenInfoInDB = screenInfoAlreadyInDB.Find(soid => soid.GetScreenId() == actualScreen.GetScreenId());
                Monitor synchScreen = synchronizedScreens?.Find(s => s.MonitorHandler == actualScreen.GetScreenId());

                SetScreenName(screenInfoInDB, synchScreen, actualScreen);

                // Priority is synchronized monitor, then database record, then
                // StartOptions.Default. For example, a screen in the database but not synchronized
                // takes its stored options. A screen in neither gets Default.
                actualScreen.StartOptions = synchScreen != null ? synchScreen.StartOptions : screenInfoInDB != null ? screenInfoInDB.StartOptions : StartOptions.Default;
                // Same order as the start options, but with no default, so a screen found in
                // neither source gets a null playlist.
                actualScreen.AssignedPlaylist = synchScreen != null ? synchScreen.AssignedPlaylist : screenInfoInDB?.AssignedPlaylist;

                if (screenInfoInDB != null)
                {
                    actualScreen.ScreenID = screenInfoInDB.ScreenID;
                    actualScreen.BackgroundImage = screenInfoInDB.BackgroundImage;
                    actualScreen.ContainerLocation = screenInfoInDB.ContainerLocation;
                    actualScreen.PercentSizeContainerLayout = screenInfoInDB.PercentSizeContainerLayout;
                    actualScreen.DisplayBackgroundImage = screenInfoInDB.DisplayBackgroundImage;
                    actualScreen.TimePeriod = screenInfoInDB.TimePeriod;
                    actualScreen.AutomaticMode = screenInfoInDB.AutomaticMode;

                    // Splash state is copied only from a synchronized entry with the same screen
                    // id. If there is none, SplashIsOpen becomes false and Splash and SplashThread
                    // become null.
                    ScreenInfo1 matchingInCurrentScreenInfo = currentScreens.FirstOrDefault(soid => soid.GetScreenId() == screenInfoInDB.GetScreenId());
                    ScreenInfo1 matchingInCurrentSimPlaylist = currentSimScreens.FirstOrDefault(soid => soid.GetScreenId() == screenInfoInDB.GetScreenId());
                    actualScreen.SplashIsOpen = matchingInCurrentScreenInfo != null;
                    actualScreen.SimplifiedSplashIsOpen = matchingInCurrentSimPlaylist != null;
                    actualScreen.Splash = matchingInCurrentScreenInfo?.Splash;
                    actualScreen.SplashThread = matchingInCurrentScreenInfo?.SplashThread;
                }
                else
                {
                    // Without a database record the id comes only from the synchronized monitor,
                    // so it stays null when that is missing too.
                    actualScreen.ScreenID = synchScreen?.MonitorHandler;
                    notSynchonizedScreenInfo.Add(actualScreen);
                }
            }
            DeleteObsoleteScreens(notSynchonizedScreenInfo);

            _screenInfoList?.AddRange(notSynchonizedScreenInfo);
            // Passed by ref, so the repository is able to assign a different list to
            // _screenInfoList.
            _unitOfWork.ScreensRepository.InsertAllScreensAtOnce(ref _screenInfoList);
        }

        /// <summary>
        /// Turns the screen id into an index with ScreenInfo1.GetAllScreenIndex and delegates the
        /// test. The calling member's name is filled in by the compiler and passed along.
        /// </summary>
        public static bool BelongToScreen(int pid, string screenID, IntPtr? handle = null, [CallerMemberName]string caller = "")
        {
            int index = ScreenInfo1.GetAllScreenIndex(screenID);
            return BelongToScreenByIndex(pid, index, handle, caller);
        }

        public static void RefreshProcesses()
        {
            // The lock makes the three steps run as one unit against any other code holding
            // _lockSendFromRefresh. Running processes are gathered first, so the clear and add
            // steps work from the same snapshot.
            lock (_lockSendFromRefresh)
            {

                GetAllRelevantRunningProcesses();
                ClearNotRunningApps();
                AddRunningApps();
            }
        }

        public static void StopContentOnScreen(string monitorHandler)
        {
            // The report is started without awaiting it, and the method still goes on to look up
            // the screen with the null id.
            if (monitorHandler == null)
                ServerInteractionProvider.ReportErrorAsync(ReportErrorMessages.MonitorHandlerIsNull);

            var screen = GetScreenInfoByScreenID(monitorHandler);

            screen.ContentManager.Stop();
        }

        public static void StopAllAppsOnScreen(string monitorHandler)
        {
            if (monitorHandler == null)
                ServerInteractionProvider.ReportErrorAsync(ReportErrorMessages.MonitorHandlerIsNull);

            // The app data is filled and the screen's scheduler is stopped before the process
            // refresh. The list of apps on the screen is then read from fresh data.
            FillApplications();
            var screen = GetScreenInfoByScreenID(monitorHandler);
            StopPlaylistAppsScheduler(screen);
            RefreshProcesses();
            List<ApplicationInfo> appsOnScreen = GetApplicationsData(monitorHandler, true);
            // Internet Explorer is closed through the ShellWindows COM collection: every browser
            // window whose HWND equals the process main window is told to Quit. All other apps are
            // ended through KillProcess.
            var allIeWindows = new ShellWindows();
            foreach (var appInfo in appsOnScreen)
            {
                if (appInfo.PName == "iexplore")
                {
                    if (appInfo.PID != null)
                    {
                        Process p = Process.GetProcessById((int)appInfo.PID);
                        int h = (int)p.MainWindowHandle;
                        foreach (IWebBrowser2 ie in allIeWindows)
                        {
                            if (h == ie.HWND)
                            {
                                ie.Quit();
                            }
                        }
                    }
                }
                else
                {
                    KillProcess(appInfo);
                }
            }
        }

        public static void CleanScreenInfoList()
        {
            if (_screenInfoList != null)
            {
                // Only screens with an id have their background form closed. Setting the field to
                // null afterwards lets a later call skip the already closed form.
                foreach (ScreenInfo1 si in _screenInfoList)
                {
                    if (si.ScreenID != null && si.BckgImageFrm != null)
                    {
                        si.BckgImageFrm.Close();
                        si.BckgImageFrm = null;
                    }
                }
            }
        }
        /// <summary>
        /// Changes the given list in place and returns that same list instance.
        /// </summary>
        public static List<string> ParametersValidate(List<string> parameters)
        {
            for (int i = 0; i < parameters.Count; i++)
            {
                parameters[i] = ParameterValidate(parameters[i]);
            }
            return parameters;
        }

        public static string ParameterValidate(string parameter)
        {
            // Quotes a value only when it is non-empty, does not already start with a quote, and
            // is either an existing file or contains a comma. For example, 1,2 becomes "1,2",
            // while a plain word such as loop is returned as it is.
            if (!string.IsNullOrEmpty(parameter) && parameter[0] != '\"' && (File.Exists(parameter) || parameter.Contains(",")))
            {
                parameter = "\"" + parameter + "\"";
            }

            return parameter;
        }

        /// <summary>
        /// Remembers the cursor position and blocks user input. It then puts the cursor on the
        /// window's screen, waits the timeout, and repositions it once more. Finally it unblocks
        /// input and restores the cursor to its old position.
        /// </summary>
        public static void FocusOnTheScreen(IntPtr Hwnd, int milisecondsTimeout)
        {
            Win32ApiHelper.POINTAPI point;
            Win32ApiHelper.GetCursorPos(out point);
            Win32ApiHelper.BlockInput(true);
            SetCursorOnSpecificScreen(Hwnd);
            System.Threading.Thread.Sleep(milisecondsTimeout);
            SetCursorOnSpecificScreen(Hwnd);
            Win32ApiHelper.BlockInput(false);
            Win32ApiHelper.SetCursorPos(point.x, point.y);
        }

        /// <summary>
        /// Picks a start strategy by testing the lower-cased path for substrings in a fixed order,
        /// so a path matching several tests takes the first branch. The returned ExecProcess always
        /// gets true as its second argument.
        /// </summary>
        public static ExecProcess StartProcess(ApplicationInfo appInfo, bool startOpt = false, List<IntPtr> existingHwnd = null)
        {
            var process = new Process();
            ProcessStartInfo info;

            // The lower-cased copy is used only for matching. Trim removes every leading and
            // trailing quote character but keeps the original letter case.
            string execFilePath = appInfo.FullPath.ToLower();
            // ProcessStartInfo takes the file name itself, unquoted (Mono finds no quoted name).
            string safeFullPath = appInfo.FullPath.Trim('"');

            var validParameters = ParametersValidate(appInfo.Parameters);
            // Only the first validated parameter becomes the argument string, except in the
            // launcher branch, which uses the whole list. An empty list gives null here.
            string sParameters = validParameters.FirstOrDefault();

            bool shouldAssingHandle = true;

            if (execFilePath.Contains("winword") || execFilePath.Contains("excel") || execFilePath.Contains("mediaplayer"))
            {
                try
                {
                    // If starting fails, the error is logged, shown and reported, and the method
                    // returns the fresh, never started Process object created at the top.
                    info = new ProcessStartInfo(safeFullPath, " -nomerge " + sParameters);
                    process = Process.Start(info);
                }
                catch (Exception e)
                {
                    string message = string.Format(ExceptionMessagesDesktopConstants.StartProcessErrorOccured, safeFullPath, sParameters, e);
                    _log.Error(message);
                    TrayIconService.Instance.ShowNotification(TrayIconNotificationConstants.SomethingWentWrong, TrayIconNotificationConstants.ReportTheProblem, 1, ToolTipIcon.Info);
                    ServerInteractionProvider.ReportErrorAsync(ReportErrorMessages.UnknownError, exception: e);
                }

            }
            else if (execFilePath.Contains("msedge"))
            {
                // The msedge windows that already exist are recorded before the new start.
                // UpdateStartedProcess can then tell the new process apart and store it in process
                // through the ref.
                Dictionary<int, IntPtr> collection = GetProcessesIDsWithHwndByName("msedge");
                info = new ProcessStartInfo(safeFullPath, sParameters + " --hide-crash-restore-bubble --disable-features=Translate --disable-infobars --noerrdialogs --new-window");
                Process.Start(info);

                UpdateStartedProcess("msedge", ref process, collection, existingHwnd);
            }
            else if (execFilePath.Contains("vlc"))
            {
                // Serializes VLC starts. With startOpt the startup delay is spent inside the lock,
                // so every other VLC start waits for it as well.
                lock (_vlcOrderedLock)
                {
                    if (startOpt)
                        Thread.Sleep(DesktopConstants.FreezeVLCinStartupOption);

                    sParameters = sParameters.ConcatWithSpace(GeneralConstants.DisablePrivacyNetworkPoliciesParameter, GeneralConstants.NoOverlayParameter, GeneralConstants.ApplyVlcConfigurationParameter);

                    _log.InfoFormat("VLC, safePath: {0}, validParameters: {1}", safeFullPath, sParameters);

                    info = new ProcessStartInfo(safeFullPath, sParameters);
                    process = Process.Start(info);
                }
            }
            else if (appInfo.IsChromeLauncher())
            {
                _log.Info($"Chrome Launcher INFO: Chrome launcher process creating started. Valid parameters: {validParameters}");

                bool createAppProcess = true;

                // Only the caller that finds no ZENLELINChromeLauncher process starts one. Every other
                // caller leaves a per-screen config file for the running launcher instead.
                lock (_mclProcessLocker)
                {
                    var processes = Process.GetProcessesByName("ZENLELINChromeLauncher");
                    // Equivalent to "no launcher process is running", because a null array and an
                    // empty array are both accepted.
                    if (processes == null || processes != null && processes.Length == 0)
                    {
                        MclStartNewProcess(appInfo, validParameters, safeFullPath);
                    }
                    else
                    {
                        // A launcher is already running, so this caller writes a start config for
                        // its screen instead of starting a new one.
                        createAppProcess = false;
                    }
                }

                if (!createAppProcess)
                {
                    var confFilesPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), DesktopConstants.BravavanFolderName, DesktopConstants.ChromeLauncherStartConfigsFolderName);

                    if (!Directory.Exists(confFilesPath))
                    {
                        Directory.CreateDirectory(confFilesPath);
                    }

                    // The config file is named after the screen id. An existing file is left
                    // untouched, so a second request for the same screen keeps the first one's
                    // content.
                    var configFilePath = Path.Combine(confFilesPath, appInfo.ScreenID);

                    if (!File.Exists(configFilePath))
                    {
                        var itemLinks = GetItemLinksFromParams(appInfo, validParameters);

                        // Anonymous object whose member names become the JSON property names. For
                        // example, appInfo.IsMuted is written as "IsMuted".
                        var fileContent = new
                        {
                            ItemLinks = itemLinks,
                            CacheKey = $"{DesktopConstants.FilePrefix}{appInfo.ScreenID}",
                            appInfo.IncognitoMode,
                            appInfo.IsMuted,
                            appInfo.IsContentStretched,
                            appInfo.LayoutSplitViewType,
                            appInfo.Order,
                            appInfo.UseExactFolderDuration,
                            appInfo.RssConfigs,
                            appInfo.BordersSettings,
                            appInfo.Theme
                        };

                        var fileContentInJson = JsonConvert.SerializeObject(fileContent, Formatting.None);
                        File.WriteAllText(configFilePath, fileContentInJson);
                    }

                    // After about 1.1 s the launcher processes are read again. If
                    // IsMclProcessInvalid judges them unusable, a new launcher is started. Before
                    // that, the method waits for the first one to exit if it has no main window.
                    Thread.Sleep(1100);

                    var mclProcesses = Process.GetProcessesByName("ZENLELINChromeLauncher");

                    if (IsMclProcessInvalid(mclProcesses))
                    {
                        var firstProcess = mclProcesses?.FirstOrDefault();

                        if (firstProcess != null && firstProcess.MainWindowHandle == IntPtr.Zero)
                            WaitForProcessExit(firstProcess);

                        MclStartNewProcess(appInfo, validParameters, safeFullPath);
                    }
                }

                _log.Info("Chrome Launcher INFO: Chrome launcher process created.");

                bool chromeAppIsMissing = true;

                // Polls every 100 ms with no time limit until the fix-up call gives appInfo both a
                // non-zero Hwnd and a proc with a main window. appInfo is passed by ref and may be
                // reassigned on each round.
                while (chromeAppIsMissing)
                {
                    MclHelper.FixChromeLauncherProcess(ref appInfo, appInfo.ScreenID);

                    chromeAppIsMissing = appInfo.Hwnd == IntPtr.Zero || appInfo.proc.MainWindowHandle == IntPtr.Zero;

                    if (chromeAppIsMissing)
                        Thread.Sleep(100);
                }

                // In this branch the returned process is whatever process the fix-up stored in
                // appInfo.proc.
                process = appInfo.proc;
            }
            else if (appInfo.IsChrome())
            {
                try
                {
                    var collection = GetProcessesIDsWithHwndByName("chrome");
                    // Arguments are the fixed keys before, the first parameter, then the fixed
                    // keys after, each separated by one space. UseShellExecute is false, so the
                    // file is started directly and not through the shell.
                    info = new ProcessStartInfo(safeFullPath, DesktopConstants.ScreenManager.Chrome.KeysBeforeTarget + " " + sParameters + " " + DesktopConstants.ScreenManager.Chrome.KeysAfterTarget)
                    {
                        UseShellExecute = false
                    };

                    process = Process.Start(info);
                    UpdateStartedProcess("chrome", ref process, collection, null);
                }
                catch (Exception e)
                {
                    string message = string.Format(ExceptionMessagesDesktopConstants.StartProcessErrorOccured, safeFullPath, sParameters, e);
                    _log.Error(message);
                    TrayIconService.Instance.ShowNotification(TrayIconNotificationConstants.SomethingWentWrong, TrayIconNotificationConstants.ReportTheProblem, 1, ToolTipIcon.Info);
                    ServerInteractionProvider.ReportErrorAsync(ReportErrorMessages.UnknownError, exception: e);
                }
            }
            else
            {
                // Any other application is started with its first validated parameter as the whole
                // argument string.
                _log.InfoFormat("Starting process {0} with arguments: {1}", safeFullPath, sParameters);

                info = new ProcessStartInfo(safeFullPath, sParameters);
                process = Process.Start(info);
            }

            return new ExecProcess(process, shouldAssingHandle);
        }

        /// <summary>
        /// Walks the window tree depth first with FindWindowEx and adds every child handle to the
        /// shared result list. maxCount caps the children read per parent, not the total. Each
        /// recursive call has its own counter, so with maxCount 2 a parent with two children that
        /// each have two children yields six handles.
        /// </summary>
        private static List<IntPtr> GetAllChildrenWindowHandles(IntPtr hParent, int maxCount, List<IntPtr> result)
        {
            int count = 0;
            IntPtr prevChild = IntPtr.Zero;
            while (count < maxCount)
            {
                IntPtr hChild = Win32ApiHelper.FindWindowEx(hParent, prevChild, null, null);
                if (hChild == IntPtr.Zero)
                {
                    break;
                }

                result.Add(hChild);

                GetAllChildrenWindowHandles(hChild, maxCount, result);
                prevChild = hChild;
                count++;
            }
            return result;
        }

        public static void HideWindowFromTaskbar(IntPtr pMainWindow, bool refreshExplorer)
        {
            _log.InfoFormat("Start HideWindowFromTaskbar, pMainWindow: {0}", pMainWindow);
            Win32ApiHelper.ShowWindow(pMainWindow, Win32ApiHelper.SW_HIDE);
            // Adds WS_EX_TOOLWINDOW to the extended style while the window is hidden. Tool windows
            // get no taskbar button, and showing the window again makes the taskbar notice the new
            // style.
            Win32ApiHelper.SetWindowLong(pMainWindow, Win32ApiHelper.GWL_EXSTYLE, Win32ApiHelper.GetWindowLong(pMainWindow, Win32ApiHelper.GWL_EXSTYLE) | (int)Win32ApiHelper.WS_EX_TOOLWINDOW);
            Win32ApiHelper.ShowWindow(pMainWindow, Win32ApiHelper.SW_SHOW);
            if (refreshExplorer)
            {
                RefreshWindowsExplorer();
            }
            _log.InfoFormat("Finish HideWindowFromTaskbar");
        }

        /// <summary>
        /// Wraps the path in quotes unless its first character is already a quote, so C:\a b.exe
        /// becomes "C:\a b.exe". An empty string throws at the index check.
        /// </summary>
        public static string GetSafeFullPath(string currentFullPath)
        {
            string safeFullPath = "";
            if (currentFullPath[0] != '\"')
            {
                safeFullPath = "\"" + currentFullPath + "\"";
                _log.InfoFormat("currentFullPath: {0}, safeFullPath: {1}", currentFullPath, safeFullPath);

                return safeFullPath;
            }
            else
            {
                _log.InfoFormat("currentFullPath: {0}, safeFullPath: {1}", currentFullPath, safeFullPath);

                return currentFullPath;
            }
        }

        public static ScreenInfo1 GetPrimaryScreenInfo()
        {
            int primaryScreenIndex = GetPrimaryScreenIndex();
            ScreenInfo1 primaryScreenInfo = GetScreenInfo(primaryScreenIndex);

            return primaryScreenInfo;
        }

        /// <summary>
        /// Returns the position of the pid in _processesData. A pid that is not found also gives 0,
        /// the same value as a match on the first entry.
        /// </summary>
        public static int GetIndexByPID(int pid)
        {
            int index = 0;
            foreach (ProcessInfo p in _processesData)
            {
                if (p.PID == pid)
                    return index;
                ++index;
            }

            return 0;
        }

        internal static Dictionary<IntPtr, string> GetOpenWindowsFromPID(int processID)
        {
            IntPtr hShellWindow = Win32ApiHelper.GetShellWindow();
            var dictWindows = new Dictionary<IntPtr, string>();

            // The callback always returns true, so enumeration covers every top-level window. It
            // skips the shell window, hidden windows, windows with no title and windows owned by
            // other processes.
            Win32ApiHelper.EnumWindows((windowHadle, lParam) =>
            {
                if (windowHadle == hShellWindow)
                {
                    return true;
                }

                if (!Win32ApiHelper.IsWindowVisible(windowHadle))
                {
                    return true;
                }

                int length = Win32ApiHelper.GetWindowTextLength(windowHadle);
                if (length == 0)
                {
                    return true;
                }

                Win32ApiHelper.GetWindowThreadProcessId(windowHadle, out var pid);

                if (pid != processID)
                {
                    return true;
                }

                var builder = new StringBuilder(length);
                // The buffer size passed is one more than the title length, leaving room for the
                // terminating null character.
                Win32ApiHelper.GetWindowText(windowHadle, builder, length + 1);

                dictWindows.Add(windowHadle, builder.ToString());

                return true;
            }, 0);
            return dictWindows;
        }



        /// <summary>
        /// Moves the main window of process pid onto scr. Returns false when the process never
        /// shows a usable window, when a ZENLELINChromeLauncher window titled "ZENLELINChromeLauncher…" is
        /// found, or when any exception is caught; it returns true otherwise. The call blocks with
        /// sleeps and polling.
        /// </summary>
        public static bool SendWindowToScreen(int pid, ScreenInfo1 scr, bool hideIconInTaskbar, bool windowStateMaximized = true, IntPtr? windowHandle = null)
        {
            try
            {
                var logId = Guid.NewGuid();
                _log.InfoFormat("SPECIAL LOG {0}: Screen Id is {1}. Screen Index is {2}. Screen name is '{3}'. DeviceName:{4} Screen X = {5}. Screen Y = {6}.", logId, scr.ScreenID, scr.WindowsScreenIndex, scr.Name, scr.WindowsName, scr.ScreenBounds.X, scr.ScreenBounds.Y);

                // An index past the number of attached screens means the screen data is out of
                // date, so it is looked up again by screen id.
                if (scr.WindowsScreenIndex > Screen.AllScreens.Length)
                {
                    _log.InfoFormat($"screen variable is null, trying to refresh screen value...");
                    scr = GetScreenInfoByScreenID(scr.ScreenID);
                    _log.InfoFormat("ScreenInfo1 after refresh: Screen Id is {0}. Screen Index is {1}. Screen name is '{2}'. Screen X = {3}. Screen Y = {4}.", scr.ScreenID, scr.WindowsScreenIndex, scr.Name, scr.ScreenBounds.X, scr.ScreenBounds.Y);
                }

                CheckProcessExist(pid);
                // If the process is already gone, GetProcessById throws, and the outer catch makes
                // the method return false.
                var process = Process.GetProcessById(pid);

                _log.InfoFormat("SPECIAL LOG {0}: Process is '{1}'. Process Id is {2}. Process.MainWindowHandle is {3}.", logId, process.ProcessName, process.Id, process.MainWindowHandle);

                var name = process.ProcessName;
                var isChrome = name == "chrome";
                var isChromeLauncher = name == "ZENLELINChromeLauncher";
                var isLogicity = string.Equals(name, "pcsws", StringComparison.OrdinalIgnoreCase);
                var chromeLauncherWaitWatch = Stopwatch.StartNew();

                // Polls every 100 ms until the process has a main window or exits. Only pcsws,
                // compared ignoring case, has a time limit. Once NoWindowTimeoutMs has elapsed it
                // is killed and the loop ends. Every other process can wait here indefinitely.
                while (!process.HasExited && GetMainWindowHandleSafe(process) == IntPtr.Zero)
                {
                    if (isLogicity && chromeLauncherWaitWatch.ElapsedMilliseconds >= NoWindowTimeoutMs)
                    {
                        KillProcessWithoutWindow(process, name, logId, chromeLauncherWaitWatch.Elapsed);
                        break;
                    }

                    _log.Info("Chrome issue INFO: inside while and if for mawchrome.");

                    Thread.Sleep(100);
                    process.Refresh();
                }

                var pMainWindow = GetMainWindowHandleSafe(process);

                _log.InfoFormat("SPECIAL LOG {0}: After loop - Process.MainWindowHandle is {1}.", logId, pMainWindow);

                // A handle given by the caller takes priority over the process main window.
                var handle = windowHandle ?? pMainWindow;

                _log.InfoFormat("SPECIAL LOG {0}: Handle is {1}.", logId, handle);

                if (!ShouldContinueOperation(handle, process))
                {
                    LogProcessWithoutWindow(logId, process, name, chromeLauncherWaitWatch.Elapsed);

                    _log.Info("Condition !handle.Equals(IntPtr.Zero) in function SendWindowToScreen was false");

                    return false;
                }

                // A process with this exact name is moved by MoveLogicityWindowsToScreen and skips
                // all of the placement below, including the final screen check.
                if (name == "Logicity Desktop")
                {
                    MoveLogicityWindowsToScreen(process, scr);
                    return true;
                }

                if (isChrome)
                    _log.Info($"Sending CHROME to Screen '{scr.WindowsName}': BEFORE Refresh,  MainWindowTitle is '{process.MainWindowTitle}'.");

                // 9 is the Win32 SW_RESTORE command, which brings a minimized or maximized window
                // back to its normal state first.
                Win32ApiHelper.ShowWindowAsync(handle, 9);

                // The body runs at least once. msedge and chrome are never refreshed here, so
                // their MainWindowHandle keeps its cached value. For chrome, the handle is re-read
                // each round unless the caller supplied one.
                do
                {
                    Thread.Sleep(100);

                    if (name != "msedge" && name != "chrome")
                        process.Refresh();

                    if (isChrome)
                    {
                        handle = windowHandle ?? process.MainWindowHandle;

                        _log.Info($"Sending CHROME to Screen {scr.WindowsName}: AFTER Refresh,  MainWindowTitle is '{process.MainWindowTitle}'.");
                    }

                    // Chrome Launcher found.
                    if (isChromeLauncher && GetOpenWindowsFromPID(process.Id).Values.Any(v => v.StartsWith("ZENLELINChromeLauncher")))
                    {
                        return false;
                    }
                }
                while (!process.HasExited && process.MainWindowHandle == IntPtr.Zero);

                try
                {
                    // Waits up to 10 s for the process to become idle for input. The exception
                    // thrown for processes without a message loop, or already exited ones, is
                    // ignored.
                    process.WaitForInputIdle(10000);
                }
                catch
                {
                }

                if (isChrome || name == "ZENLELINChromeLauncher")
                {
                    // Chrome and launcher windows are positioned under one lock. 3 is the Win32
                    // SW_MAXIMIZE command, and the 500 ms sleep holds the lock while the window
                    // settles.
                    lock (_lockZENLELINChromeLauncher)
                    {
                        var setWindowPositionResult = SetWindowPosition(handle, scr.ScaledBounds, 68);
                        Win32ApiHelper.ShowWindowAsync(handle, 3);
                        Thread.Sleep(500);
                    }
                }
                else
                {
                    OpenWindowAccordingToSettings(handle, scr, logId, process, ref windowHandle, windowStateMaximized);
                }

                // Runs for every path that reaches here, after either placement branch.
                EnsureWindowIsOnCorrectScreen(handle, scr, name, windowStateMaximized);

                // Only with hideIconInTaskbar set does SetPersistenceMode get the handle, with
                // true.
                if (hideIconInTaskbar)
                    SetPersistenceMode(handle, true);

                return true;
            }
            catch (Exception e)
            {
                _log.ErrorFormat("Error caught in function SendWindowToScreen. {0}", e);
                return false;
            }
        }

        private static IntPtr GetMainWindowHandleSafe(Process process)
        {
            try
            {
                return process.MainWindowHandle;
            }
            catch (InvalidOperationException)
            {
                // The process might have exited.
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// Logs the wait time and a description of the process, kills it, and waits up to 3 s for
        /// it to exit. Any failure is only logged, so the caller's wait loop still breaks.
        /// </summary>
        private static void KillProcessWithoutWindow(Process process, string processName, Guid logId, TimeSpan waited)
        {
            try
            {
                _log.WarnFormat("SPECIAL LOG {0}: Process '{1}' (Id {2}) still has no window after {3:0.0} s. Killing it, so the app can be started again. {4}", logId, processName, process.Id, waited.TotalSeconds, DescribeProcess(process, processName));
                process.Kill();
                process.WaitForExit(3000);
            }
            catch (Exception exception)
            {
                _log.WarnFormat("SPECIAL LOG {0}: Cannot kill process {1} that has no window. {2}", logId, process.Id, exception.Message);
            }
        }

        private static void LogProcessWithoutWindow(Guid logId, Process process, string processName, TimeSpan waited)
        {
            try
            {
                // HasExited and Id can throw for a process that cannot be queried, so the message
                // is built inside the try block.
                _log.WarnFormat("SPECIAL LOG {0}: Process '{1}' (Id {2}) {3} without creating a window. It was waited for {4:0.0} s.", logId, processName, process.Id, process.HasExited ? "exited" : "is running", waited.TotalSeconds);
            }
            catch (Exception exception)
            {
                _log.WarnFormat("SPECIAL LOG {0}: Cannot get the state of process {1} that has no window. {2}", logId, process.Id, exception.Message);
            }
        }

        /// <summary>
        /// Builds one log text from three parts: resource use, the process's windows, and how many
        /// processes share its name. A failure in the first or third part is written into the text
        /// in place of that part.
        /// </summary>
        private static string DescribeProcess(Process process, string processName)
        {
            var builder = new StringBuilder();

            try
            {
                process.Refresh();
                // The working set is divided with integer division, so 157286400 bytes shows as
                // 150 MB.
                builder.AppendFormat("Threads: {0}. CPU time: {1:0.0} s. Working set: {2} MB. ",
                    process.Threads.Count,
                    process.TotalProcessorTime.TotalSeconds,
                    process.WorkingSet64 / (1024 * 1024));
            }
            catch (Exception exception)
            {
                builder.AppendFormat("Process info is not available ({0}). ", exception.Message);
            }

            builder.AppendFormat("Windows of the process: {0}. ", DescribeProcessWindows(process.Id));

            try
            {
                Process[] sameNameProcesses = Process.GetProcessesByName(processName);
                builder.AppendFormat("Running '{0}' processes: {1}.", processName, sameNameProcesses.Length);

                // The Process objects from GetProcessesByName are only counted, so each is
                // disposed right away.
                foreach (Process sameNameProcess in sameNameProcesses)
                {
                    sameNameProcess.Dispose();
                }
            }
            catch (Exception exception)
            {
                builder.AppendFormat("Running processes are not available ({0}).", exception.Message);
            }

            return builder.ToString();
        }
    }
}
