/*
 * Ends processes and their descendants, waits for them to disappear, and provides screen,
 * automatic-mode and window-focus helpers for the static ScreenManager. killProcess first removes
 * the PID from the schedulers of running non-automatic screens. It then picks a close strategy by
 * window handle or process name, falling back to KillProcessTree, which gathers the tree through
 * WMI parent lookups and kills it from the leaves up. Automatic-mode and application lookups go
 * through one shared UnitOfWork instance. The MonitorVideoWall data class is declared here in a
 * separate namespace.
 */
using log4net;
using AldeLix.Services.Singletones;
using AldeLix.Services.UIworkers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Management;
using System.Threading;
using AldeLix.DraroLio.Data_management;
using AldeLix.DraroLio.Info_classes;
using AldeLix.DraroLio.Util.Enums;
using AldeLix.DraroLio.Util;
using DataSource = AldeLix.DraroLio.Data_management.DataSource;
using Zenlelin.Domain.Core.Constants.Desktop;
using Zenlelin.Domain.Core.Enumerations;
using Zenlelin.Common.Domain.Models.MonitorModels;
using Zenlelin.Domain.Core.Entities;
using DisplayDevInformation;
using System.Collections.Concurrent;

namespace AldeLix.DraroLio.ScreenManager
{
    public static partial class ScreenManager
    {
        #region Fields

        // log4Net section
        private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        // Unit of work instance for data acces
        private static readonly UnitOfWork _unitOfWork = new UnitOfWork();

        private static object _mclProcessLocker = new object();

        public static bool LockChromeOperations = false;

        /// <summary>
        /// Created unsignaled; once Set, it stays signaled for every waiter until Reset is called.
        /// </summary>
        public static ManualResetEvent SendingEvent = new ManualResetEvent(false);

        public static Dictionary<IntPtr, string> UsedChromeProcessesForSeveralScreens = new Dictionary<IntPtr, string> { };

        private static readonly object _lockExplorerRefresh = new object();

        private static readonly object _againstStuckingLock = new object();

        private static readonly object _vlcOrderedLock = new Object();

        private static readonly object _lockingVar = new object();

        private static readonly object _lockSendFromRefresh = new object();

        private static readonly object _lockGetMonitorsInfo = new object();

        private static readonly object _lockZENLELINChromeLauncher = new object();

        /// <summary>
        /// Holds one CancellationTokenSource per window handle; ConcurrentDictionary lets threads
        /// add and remove entries without an external lock.
        /// </summary>
        private static readonly ConcurrentDictionary<IntPtr, CancellationTokenSource> _screenWatchers = new ConcurrentDictionary<IntPtr, CancellationTokenSource>();
        #endregion Fields

        /// <summary>
        /// Delegate shaped for window-enumeration callbacks, taking a window handle and a
        /// caller-supplied parameter.
        /// </summary>
        public delegate bool EnumWindowProc(IntPtr hWnd, IntPtr parameter);

        /// <summary>
        /// Ends a process by PID, choosing among closing one window, killing explorer directly,
        /// asking the launcher to close, or killing the whole process tree. A null PID returns at
        /// once, and any exception along the way is logged as a missing process.
        /// </summary>
        private static void killProcess(int? pid, IntPtr? windowHandle = null)
        {
            if (pid == null)
            {
                return;
            }

            Process myProc = null;

            try
            {
                // If the PID is gone, GetProcessById throws, myProc stays null and nothing beyond
                // the warning happens.
                myProc = Process.GetProcessById((int)pid);
            }
            catch
            {
                _log.WarnFormat("Process ID {0} does not exist!", pid);
            }

            try
            {
                if (myProc != null)
                {
                    // Only screens with a running scheduler in manual mode that hold this PID are
                    // touched, so their schedulers no longer list it once it ends.
                    var runningPlaylistsOnScreens = from s in ScreenInfoList.Where(s => s.IsSchedulerRunning())
                                                    where s.ContentManager.IsAutomatic == false && s.ContentManager.ContainsProc((int)pid)
                                                    select s;

                    foreach (ScreenInfo1 runningPlaylistsOnScreen in runningPlaylistsOnScreens)
                    {
                        runningPlaylistsOnScreen.RemoveProcFromScheduler((int)pid);
                    }

                    _log.InfoFormat("Process before kill, myProc.ProcessName: {0}, myProc.Id: {1}", myProc?.ProcessName, myProc?.Id);


                    if (windowHandle != null)
                    {
                        // Posts WM_CLOSE to that one window and returns immediately; the process
                        // may keep running, which is why no wait follows in this case.
                        bool killResult = Win32ApiHelper.PostMessage((IntPtr)windowHandle, Win32ApiHelper.WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
                    }
                    else if (myProc.ProcessName == "explorer")
                    {
                        // explorer.exe have async restart  and it's muss have quick action to kill, close not work
                        myProc.Kill();
                        _log.InfoFormat("Process after kill, myProc.ProcessName: {0}, myProc.Id: {1}", myProc.ProcessName, myProc.Id);
                    }
                    else if (myProc.ProcessName == "ZENLELINChromeLauncher")
                    {
                        // Requests a close through the main window instead of killing; the wait
                        // below still applies, so a launcher that ignores the request holds the
                        // caller for the full timeout.
                        myProc.CloseMainWindow();
                        _log.InfoFormat("Process after CloseMainWindow, myProc.ProcessName: {0}, myProc.Id: {1}", myProc.ProcessName, myProc.Id);
                    }
                    else
                    {
                        // Kills the process together with every descendant found in the current
                        // process snapshot.
                        KillProcessTree(myProc);
                        _log.InfoFormat("Process after kill, myProc.ProcessName: {0}, myProc.Id: {1}", myProc.ProcessName, myProc.Id);
                    }

                    //wait for process to be killed
                    if (windowHandle == null)
                    {
                        waitForProcessToBeKilled(pid);
                    }
                    _log.InfoFormat("Process after kill, myProc.ProcessName: {0}, myProc.Id: {1}, SpecificWindowHandle: {2}", myProc.ProcessName, myProc.Id, windowHandle == null ? "none" : windowHandle.ToString());
                }
            }
            catch
            {
                _log.WarnFormat("Process ID {0} does not exist!", pid);
            }
        }

        /// <summary>
        /// Polls every 5 ms; after 2000 polls, at least 10 seconds, it logs, shows a tray
        /// notification, reports an error and gives up without throwing.
        /// </summary>
        private static void waitForProcessToBeKilled(int? pid)
        {
            int i = 0;
            while (ProcessExists((int)pid))
            {
                Thread.Sleep(5);

                i++;

                if (i == 2000)
                {
                    _log.InfoFormat("Process was not killed with PID {0}", pid);

                    TrayIconService.Instance.ShowNotification(TrayIconNotificationConstants.SomethingWentWrong, "Cannot kill process with PID:" + pid, 5, System.Windows.Forms.ToolTipIcon.Error);

                    ServerInteractionProvider.ReportErrorAsync(Zenlelin.Domain.Core.Constants.Desktop.ReportErrorMessages.UnknownError, errorType: ErrorType.ClientError);

                    break;
                }
            }
        }

        /// <summary>
        /// Collects the tree first, then kills entries in list order, so descendants end before
        /// their parents. A null root does nothing, a process already gone is skipped, and an
        /// exception on one entry does not stop the rest.
        /// </summary>
        public static void KillProcessTree(Process root)
        {
            if (root != null)
            {
                List<Process> ProcessList = new List<Process>();
                GetProcessAndChildren(Process.GetProcesses(), root, ProcessList);

                foreach (Process proc in ProcessList)
                {
                    try
                    {
                        if (ProcessExists(proc.Id))
                        {
                            proc.Kill();
                        }
                    }
                    catch (Exception e)
                    {
                        var message = e.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first walk: every snapshot process whose parent PID equals parent.Id is visited
        /// recursively, and the parent is appended only after its children. For example, root 10
        /// with child 20 and grandchild 30 yields [30, 20, 10]. Each visit queries the parent PID
        /// of every snapshot process again.
        /// </summary>
        private static void GetProcessAndChildren(Process[] plist, Process parent, List<Process> processListOfChildren)
        {
            foreach (Process child in plist)
            {
                if (GetParentProcessId(child) == parent.Id)
                {
                    GetProcessAndChildren(plist, child, processListOfChildren);
                }
            }
            processListOfChildren.Add(parent);
        }

        private static int GetParentProcessId(Process p)
        {
            int parentId = 0;
            try
            {
                // Reads ParentProcessId from the WMI Win32_Process instance for this PID; any
                // failure is logged and yields 0.
                ManagementObject mo = new ManagementObject("win32_process.handle='" + p.Id.ToString() + "'");
                mo.Get();
                parentId = Convert.ToInt32(mo["ParentProcessId"]);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                parentId = 0;
            }
            return parentId;
        }


        #region SQLite
        // Automatic mode in playlist
        public static void UpdateAutomaticModeInPlaylist(string screenID, bool isAutomaticMode)
        {
            _unitOfWork.ScreensRepository.UpdateAutomaticMode(screenID, isAutomaticMode);
        }

        public static bool AutomaticModeInPlaylist(string screenID)
        {
            return _unitOfWork.ScreensRepository.IsAutomaticMode(screenID);
        }

        #endregion SQLite

        /// <summary>
        /// Sets the in-memory flag first, then persists it under the screen's ID, so both hold the
        /// same value.
        /// </summary>
        public static void SetAutomaticModeStatus(ScreenInfo1 screenInfo, bool isChecked)
        {
            screenInfo.AutomaticMode = isChecked;
            ScreenManager.UpdateAutomaticModeInPlaylist(screenInfo.ScreenID, isChecked);
        }

        public static void StopPlaylistAppsScheduler(ScreenInfo1 screen)
        {
            screen.ContentManager.StopContent(false);
        }


        public static List<ApplicationInfo> getAppListFromDBByScreenID(string screenID)
        {
            var appList = new List<ApplicationInfo>();
            // The empty list created above is passed by ref for the repository to fill with the
            // screen's applications.
            _unitOfWork.ApplicationsRepository.GetApplicationsByScreenID(ref appList, screenID);

            return appList;
        }

        public static bool ScreenConnected(string screenID)
        {
            _log.InfoFormat("Start ScreenConnected with  screenID: {0}", screenID);

            ScreenInfo1 screenInfo = new ScreenInfo1(screenID);
            _log.InfoFormat("ScreenConnected, screenID: {0}, screenInfo: {1} ", screenID, screenInfo);

            // A fresh ScreenInfo1 is built from the ID; a WindowsScreenIndex of -1 means no
            // Windows screen was matched, so any other value counts as connected.
            bool Connected = screenInfo.WindowsScreenIndex != -1;

            _log.ErrorFormat("End ScreenConnected,  screenID: {0}, screenInfo.WindowsScreenIndex: {1}, Connected: {2}", screenID, screenInfo.WindowsScreenIndex, Connected);
            return Connected;
        }

        // Donuti okno aby bolo v popredi
        public static void ForceForegroundWindow(IntPtr hWnd)
        {
            // Windows limits which threads may bring a window forward. When another thread owns
            // the foreground window, its input is attached to this thread for the two calls and
            // detached right after, since leaving it attached would keep both threads' input state
            // linked.
            uint foreThread = Win32ApiHelper.GetWindowThreadProcessId(Win32ApiHelper.GetForegroundWindow(), IntPtr.Zero);
            uint appThread = Win32ApiHelper.GetCurrentThreadId();
            if (foreThread != appThread)
            {
                Win32ApiHelper.AttachThreadInput(foreThread, appThread, true);
                Win32ApiHelper.BringWindowToTop(hWnd);
                Win32ApiHelper.ShowWindow(hWnd, 5);
                Win32ApiHelper.AttachThreadInput(foreThread, appThread, false);
            }
            else
            {
                Win32ApiHelper.BringWindowToTop(hWnd);
                Win32ApiHelper.ShowWindow(hWnd, 5);
            }
        }

        /// <summary>
        /// Find running window handle by PID, restore it and bring it to the foreground
        /// </summary>
        /// <param name="appPID"></param>
        public static void setFocusOfRunningApp(int appPID)
        {
            // Throws if no process has this PID; a process without a main window gives a zero
            // handle here.
            Process process = Process.GetProcessById(appPID);
            IntPtr hWnd = process.MainWindowHandle;

            // Applies show command 9 first, then hands the handle to ForceForegroundWindow, which
            // applies command 5.
            Win32ApiHelper.ShowWindow(hWnd, 9);

            ForceForegroundWindow(hWnd);
        }

        private static bool IsGuid(string input)
        {
            Guid guid;
            // Accepts any format Guid.TryParse recognizes; the parsed value is discarded.
            return Guid.TryParse(input, out guid);
        }


        /// <summary>
        /// Static and readonly, so one instance is shared by all callers for the process lifetime;
        /// readonly fixes the reference, not the contents.
        /// </summary>
        private static readonly Dictionary<string, string> _webTitlesCache = new Dictionary<string, string>();
    }
}

namespace AldeLix.DraroLio.Models
{
    using Zenlelin.Common.Domain.Enums.Walls;

    /// <summary>
    /// Plain data holder for one monitor's size, rotation angle, position, grid row and column, and
    /// function type. MonitorRef can point to another MonitorVideoWall, so entries can reference
    /// each other.
    /// </summary>
    public class MonitorVideoWall
    {
        public string Id { get; set; }
        public string DisplayText { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int Angle { get; set; }
        public int TopPosition { get; set; }
        public int LeftPosition { get; set; }
        public FunctionType FunctionType { get; set; }
        public bool IsRotated { get; set; }
        public int GroupId { get; set; }
        public string ScreenName { get; set; }
        public string IdMappingValue { get; set; }
        public int Row { get; set; }
        public int Column { get; set; }
        public MonitorVideoWall MonitorRef { get; set; }
    }
}
