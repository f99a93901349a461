/*
 * Runs what one screen shows. It turns a playlist into ApplicationInfo entries, then a background
 * thread starts each app's process, moves its window onto this screen, and replaces it when its
 * duration runs out or when a hot-folder file reports the folder has ended. Start builds the list
 * through update_scheduler_apps and launches StartPlayingPlaylist or
 * StartPlayingSingleApplication. Stop cancels that thread, closes the current app and resets the
 * shared state (app, firstapp, currentAppId, lastAppStartedSnapshot) that the loops, the progress
 * properties and MoveNext/MovePrevious all read. A one-second timer separately works through a
 * time-ordered queue of schedule start/stop triggers, calling StartContent or Stop and resuming
 * interrupted schedules from a stack. A per-screen file under the common application data folder
 * carries settings JSON, "stop" and "FolderEnded" between this class and the launcher process.
 */
using log4net;
using Zenlelin.Domain.Core.Constants.Desktop;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.Enumerations;
using Zenlelin.Domain.Core.Exceptions;
using Zenlelin.Domain.Core.ViewModels.PlaylistViewModels.PlaylistItemViewModels.PlaylistItemLinkViewModel;
using AldeLix.Constants;
using AldeLix.Helpers;
using AldeLix.DraroLio.Content_manager.ScheduleFactory;
using AldeLix.DraroLio.Content_manager.ScheduleFactory.Interfaces;
using AldeLix.DraroLio.Data_management;
using AldeLix.DraroLio.Info_classes;
using AldeLix.DraroLio.ScreenManager;
using AldeLix.DraroLio.Util;
using AldeLix.DraroLio.Util.Enums;
using AldeLix.Services;
using AldeLix.Services.Singletones;
using AldeLix.Services.UIworkers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using static AldeLix.DraroLio.Util.Win32ApiHelper;
using File = System.IO.File;

namespace AldeLix.DraroLio.Content_manager
{
    /// <summary>
    /// Class <code>ContentManager</code> controls the logic of scheduler(RotationP).
    /// </summary>
    public class ContentManager
    {
        #region Fields

        /// <summary>
        /// Static, so every ContentManager instance shares one unit of work; schedules are read and
        /// removed through it by screen ID.
        /// </summary>
        private static readonly UnitOfWork _unitOfWork = new UnitOfWork();

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Static lock held across StartApp and the window-placement loop in StartAndMoveToScreen,
        /// so app launches from all instances of this class run one at a time.
        /// </summary>
        private static object _lockAppStart = new object();

        /// <summary>
        /// Parsed from a comma-separated app setting with each entry trimmed, so "a, b" gives
        /// ["a","b"]; a missing or empty setting gives an empty list. Make_sure_app_on_screen tests
        /// whether an entry contains the lowercased process name, so an entry "foo.exe" matches a
        /// process named "foo".
        /// </summary>
        private readonly List<string> AppsNeedingSync = string.IsNullOrEmpty(ConfigurationManager.AppSettings["AppsNeedingSync"])
                                                        ? new List<string>()
                                                        : ConfigurationManager.AppSettings["AppsNeedingSync"].Split(',').Select(s => s.Trim()).ToList();
        /// <summary>
        /// Parsed the same way; in automatic mode a matching app gets an extra 1000 ms pause after
        /// its window is sent to the screen.
        /// </summary>
        private readonly List<string> AppsNeeding1SecDelay  = string.IsNullOrEmpty(ConfigurationManager.AppSettings["AppsNeeding1SecDelay"])
                                                                ? new List<string>()
                                                                : ConfigurationManager.AppSettings["AppsNeeding1SecDelay"].Split(',').Select(s => s.Trim()).ToList();
        /// <summary>
        /// Matched by exact equality with the lowercased process name; a matching app counts its
        /// failed placement passes in tryCount and is accepted as placed on the fifth one instead
        /// of failing.
        /// </summary>
        private readonly List<string> AppsWithScreenWorkingAreaIgnore = string.IsNullOrEmpty(ConfigurationManager.AppSettings["AppsWithScreenWorkingAreaIgnore"])
                                                                       ? new List<string>()
                                                                       : ConfigurationManager.AppSettings["AppsWithScreenWorkingAreaIgnore"].Split(',').Select(s => s.Trim()).ToList();

        /// <summary>
        /// ID of the app GetNextApp last selected. Null means nothing has been selected yet, so the
        /// next GetNextApp call starts from Applications[0]; ResetValuesAfterStop sets it back to
        /// null.
        /// </summary>
        private int? currentAppId = null;
        /// <summary>
        /// Moment the current app's time slot began. StartApp and GetNextApp set it to now, and
        /// setAppByIndex backdates it. While it is null, TimeLeft reports zero and PerecentProgress
        /// reports 100.
        /// </summary>
        private DateTime? lastAppStartedSnapshot;
        /// <summary>
        /// Playback thread created by Start; Start refuses to run while it is alive, and Stop joins
        /// it and then clears it.
        /// </summary>
        private Thread threadRef;
        /// <summary>
        /// IDs passed to RemoveApp while their app was the current one; GetNextApp removes matching
        /// entries from Applications the next time it switches apps.
        /// </summary>
        private List<int>  procrastinatedDeleting = new List<int>();
        /// <summary>
        /// App currently on screen. It is passed by ref to StartAndMoveToScreen, TerminateApp and
        /// helper calls, so those calls can replace the reference itself, not just its fields.
        /// </summary>
        private ApplicationInfo app;

        /// <summary>
        /// Rotation order used by GetNextApp. update_scheduler_apps rebuilds it, AddApp, RemoveApp
        /// and UpdateItems change it from other threads, and the playback thread reads it.
        /// </summary>
        protected List<ApplicationInfo> Applications;
        protected ScreenInfo1 screen = null;

        /// <summary>
        /// First app the playlist loop picked after Start. In Playlist mode Start blocks until this
        /// or app is set, and CurrentApp and Stop fall back to it when app is null.
        /// </summary>
        private ApplicationInfo firstapp;
        /// <summary>
        /// Set by Stop and read by the next Start: when true, Start closes the process still held
        /// in app before it builds the new list.
        /// </summary>
        private bool kill_app_on_start = false;

        /// <summary>
        /// A new source is created on every Start; Stop cancels it, and both playback loops poll
        /// the token copied below.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        private CancellationToken cancellationToken;
        /// <summary>
        /// True while Stop is running; StartContent sleeps until it turns false, so a new run does
        /// not overlap the teardown.
        /// </summary>
        private bool _isThreadInStopMethod = false;

        private Playlist currentPlaylist;
        private int? currentPdfPlaylist;
        private Schedule currentSchedule;

        /// <summary>
        /// Read and written through ContentMode, whose setter stops running content before
        /// switching to another mode.
        /// </summary>
        private ScreenContentMode _contentMode = ScreenContentMode.None;
        /// <summary>
        /// Raises Elapsed every 1000 ms on a timer thread, so scheduled StartContent/Stop calls run
        /// off the playback thread; the handler stops it while working so ticks do not overlap.
        /// </summary>
        private readonly System.Timers.Timer CalendarTimer = new System.Timers.Timer();
        /// <summary>
        /// Schedules pushed aside by a newer start trigger while in Schedule mode;
        /// OnStopScheduledPlaylist pops them last-in, first-out to resume one.
        /// </summary>
        private Stack<Schedule> InterruptedSchedulesStack = new Stack<Schedule>();
        /// <summary>
        /// Every trigger created since the last sync. It is searched for the stop trigger of an
        /// interrupted schedule; entries stay here after their queue copy is dequeued.
        /// </summary>
        private List<ScheduleTrigger> ScheduleTriggers = new List<ScheduleTrigger>();
        /// <summary>
        /// Pending triggers in the order they are handled. Only SynchSchedulesWithLocalData sorts
        /// it by time; SetNextScheduleTriggers appends later triggers at the tail.
        /// </summary>
        private Queue<ScheduleTrigger> ScheduleTriggersQueue = new Queue<ScheduleTrigger>();
        /// <summary>
        /// Held around the launcher-process fix and the settings-file write in
        /// StartPlayingPlaylist, so those two steps run back to back.
        /// </summary>
        private readonly object _againstChromeStucking = new object();

        #endregion

        /// <summary>
        /// The constructor of <c>ContentManager</c>
        /// </summary>
        /// <param name="screen">
        /// The screen information.
        /// </param>
        public ContentManager(ScreenInfo1 screen)
        {
            // Only the field assignments are guarded. A failure is shown in the tray and reported
            // to the server, but construction carries on to the schedule sync and timer setup
            // below.
            try
            {
                IsAutomatic = screen.AutomaticMode;
                this.screen = screen;
                Applications = new List<ApplicationInfo>();
            }
            catch (Exception ex)
            {
                log.Error(ex);
                TrayIconService.Instance.ShowNotification(TrayIconNotificationConstants.Error, TrayIconNotificationConstants.CannotInitializeScheduler + ex.Message, 5, System.Windows.Forms.ToolTipIcon.Error);
                ServerInteractionProvider.ReportErrorAsync(string.Format(ReportErrorMessages.CannotInitializeScheduler, ex.Message), screen, null, ErrorType.ClientError);
            }
            // Triggers are built before the timer is enabled, so the first tick already sees a
            // filled queue.
            SynchSchedulesWithLocalData();
            // With a 1000 ms interval, a due trigger is picked up at most about a second after its
            // time.
            CalendarTimer.Interval = 1000;
            CalendarTimer.Elapsed += CalendarTimer_Elapsed;
            CalendarTimer.Enabled = true;
        }


        /// <summary>
        /// Used by TerminateApp and Start to end a process outright with exit code 0, without first
        /// asking its window to close.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern bool TerminateProcess(IntPtr hProcess, uint uExitCode);

        [DllImport("USER32.DLL")]
        private static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("USER32.DLL")]
        private static extern IntPtr GetShellWindow();

        [DllImport("USER32.DLL")]
        private static extern int GetWindowTextLength(IntPtr hWnd);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

        private delegate bool EnumWindowsProc(IntPtr hWnd, int lParam);

        public Playlist Playlist => this.currentPlaylist;

        public int? PdfPlaylistId => this.currentPdfPlaylist;

        /// <summary>
        /// Only replaces the stored playlist; nothing is restarted.
        /// </summary>
        public void SetAndConfigurePlaylist(Playlist pl) => this.currentPlaylist = pl;

        #region Properties

        /// <summary>
        /// Return true if there is an automatic scheduler running in thread  <c>contentRuntimeThread</c>
        /// </summary>
        public bool IsContentRunning { get; protected set; } = false;

        /// <summary>
        /// Copied from screen.AutomaticMode in the constructor and on every Start. When false, the
        /// playlist loop brings windows of already running processes forward instead of starting
        /// and terminating processes.
        /// </summary>
        public bool IsAutomatic { get; set; }

        /// <summary>
        /// The application currently shown by the scheduler.
        /// </summary>
        public ApplicationInfo CurrentApp => app ?? firstapp;

        /// <summary>
        /// Time left until the current application is replaced.
        /// </summary>
        public TimeSpan TimeLeft
        {
            get
            {
                // Falls back to firstapp before the playlist loop has assigned app.
                ApplicationInfo current = app ?? firstapp;
                if (!lastAppStartedSnapshot.HasValue || current == null)
                {
                    return default(TimeSpan);
                }

                TimeSpan elapsed = DateTime.Now - lastAppStartedSnapshot.Value;
                // Clamped at zero once the slot is used up. Example: a 30 s duration with 12.7 s
                // elapsed leaves 17.3 s, which the next line trims to 00:00:17.
                TimeSpan left = current.TimeDuration < elapsed ? new TimeSpan(0, 0, 0) : current.TimeDuration - elapsed;
                return new TimeSpan(left.Hours, left.Minutes, left.Seconds);
            }
        }

        /// <summary>
        /// Progress of the current application in percent.
        /// </summary>
        public int PerecentProgress
        {
            get
            {
                ApplicationInfo current = app ?? firstapp;
                if (!lastAppStartedSnapshot.HasValue)
                {
                    // No slot has started, or Stop has cleared it, so progress reads as complete.
                    return 100;
                }
                if (current == null)
                {
                    return 0;
                }
                // The ratio is rounded to two decimals before scaling. Example: 10 s of a 30 s
                // slot gives 0.333…, rounded to 0.33, so 33; 45 s of 30 s gives 150, because
                // nothing caps the result.
                return (int)(Math.Round((double)(DateTime.Now - lastAppStartedSnapshot.Value).Ticks / current.TimeDuration.Ticks, 2) * 100d);
            }
        }

        public bool ContainsProc(int procID)
        {
            // Matches only entries that already hold a started or adopted process.
            return Applications.Any(a => a.proc != null && a.proc.Id == procID);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Thread body for single-app mode. Each outer pass starts the app, waits, and terminates
        /// it; the pass repeats only while the playlist is repeated and content is running. A
        /// cancelled token ends the thread without terminating the app, which Stop then closes.
        /// </summary>
        private void StartPlayingSingleApplication(bool startOpt = false)
        {
            try
            {
                do
                {
                    // Starting App
                    StartAndMoveToScreen(ref app, startOpt);

                    // Browser processes may own windows on several screens, so the window placed
                    // on this screen is recorded as Hwnd; FirstOrDefault yields IntPtr.Zero when
                    // none belongs here.
                    if ((app.IsChrome() || app.IsEdge()) && app.proc != null)
                    {
                        var windows = ScreenManager.ScreenManager.GetOpenWindowsFromPID(app.proc.Id);
                        var handle = windows.Keys.FirstOrDefault(h => ScreenManager.ScreenManager.BelongToScreen(app.proc.Id, screen.ScreenID, h, "StartPlayingSingleApplication") );
                        app.Hwnd = handle;
                    }

                    // With IsRepeated, the wait lasts until TimeDuration has passed since the app
                    // started, and the outer loop then restarts it. Without it, the first clause
                    // holds whatever the time, so the app stays up until content stops.
                    while ((DateTime.Now - lastAppStartedSnapshot < app.TimeDuration && currentPlaylist.IsRepeated || !currentPlaylist.IsRepeated) && IsContentRunning && currentPlaylist != null)
                    {
                        // Polls every 100 ms, so a cancel or a crash is noticed within roughly
                        // that time plus the watchdog's own work.
                        Thread.Sleep(100);

                        if (app.IsAppWatchdogEnabled)
                        {
                            // False means the app is restarted only if its process has gone, hung
                            // or lost its window.
                            RestartAppIfNeeded(false);
                        }

                        //  stop thread in case in contr panel asked us to.
                        if (cancellationToken.IsCancellationRequested)
                        {
                            log.Info("Thread was canceled.");
                            return;
                        }
                    }

                    try
                    {
                        // Closing the app here lets the next outer pass start a fresh instance,
                        // and a failure to close does not stop the loop.
                        TerminateApp(ref app);
                    }
                    catch (Exception ex)
                    {
                        log.Error("terminateApp error: " + ex.Message);
                    }
                }
                while (currentPlaylist != null && currentPlaylist.IsRepeated && IsContentRunning);
            }
            catch (Exception ex)
            {
                // when this thread killed (when scheduler stop) we cant really do anything like show messagesor change ui elementes, it will crash
                if (!(ex is ThreadAbortException))
                {
                    // A ThreadAbortException comes from Stop aborting this thread after its 3 s
                    // join; it is only logged. Any other exception is shown, reported, and ends
                    // playback through Stop.
                    TrayIconService.Instance.ShowNotification(TrayIconNotificationConstants.UnexpectedError, ex.Message + Environment.NewLine + TrayIconNotificationConstants.PlaylistWillStop, 5, System.Windows.Forms.ToolTipIcon.Error);
                    ServerInteractionProvider.ReportErrorAsync(string.Format(ReportErrorMessages.StartingSingleAppPlaylist, ex.Message), screen, ex, ErrorType.ClientError);
                    Stop();
                }

                log.ErrorFormat("exception in Scheduler , {0}. Trace: {1}", ex.Message, ex);
            }
        }

        /// <summary>
        /// Thread body for playlist and schedule modes. Each round waits until GetNextApp hands
        /// over a different app. In automatic mode it then starts that app and terminates the
        /// previous one, or reuses the running process when the ID or path is the same. In
        /// non-automatic mode it brings the already running window forward on this screen.
        /// </summary>
        private void StartPlayingPlaylist()
        {
            try
            {
                ApplicationInfo nextApplicationInfo;
                // Set when the same browser app is shown again by hiding or closing its window.
                // The next IsTimeoutOrNextAppReady call passes it to RestartAppIfNeeded, which
                // shows the hidden window again; it then drops back to false after that one poll.
                bool restartAnyway = false;

                while (IsContentRunning)
                {
                    nextApplicationInfo = null;

                    // Each poll takes about one second plus the 30 ms inside
                    // IsTimeoutOrNextAppReady; a true result ends the wait.
                    while (!IsTimeoutOrNextAppReady(ref nextApplicationInfo, restartAnyway))
                    {
                        restartAnyway = false;
                        Thread.Sleep(1000);
                        //  stop thread in case in contr panel asked us to.
                        if (cancellationToken.IsCancellationRequested)
                        {
                            log.Info("Thread was canceled.");
                            return;
                        }
                    }

                    // If app == null means that scheduler has stopped(IsContentRunning == false) and we should stop thread
                    restartAnyway = false;

                    // Still null when the wait ended because content stopped; the outer while
                    // condition then ends the thread.
                    if (nextApplicationInfo != null)
                    {
                        // Assigned once per run; Start spins on this value in Playlist mode before
                        // it returns.
                        if (firstapp == null)
                        {
                            firstapp = nextApplicationInfo;
                        }

                        if (IsAutomatic)
                        {
                            // Chrome seems to stuck from time to time while sending chrome launchers to bottom.
                            bool sameApplication =
                                (app != null && app.ID == nextApplicationInfo.ID) ||
                                (app != null && app.FullPath == nextApplicationInfo.FullPath); //if chrome with params exactly the same - go for it

                            // The same process is kept instead of starting a second instance; what
                            // happens to it depends on the kind of app.
                            if (sameApplication)
                            {
                                // Next applications is chrome launcher
                                if (nextApplicationInfo.IsChromeLauncher())
                                {
                                    // The launcher process keeps running. It is re-resolved for
                                    // this screen and given the new item settings through its
                                    // per-screen file, instead of being restarted.
                                    lock (_againstChromeStucking)
                                    {
                                        MclHelper.FixChromeLauncherProcess(ref nextApplicationInfo, screen.ScreenID);
                                        WriteUrlForNextZenlelinChromeLauncherApplication(nextApplicationInfo);
                                    }
                                }
                                // Chrome or Egde
                                else if (app != null && app.proc != null)
                                {
                                    // A browser window is hidden or closed here, and the next poll
                                    // passes true to RestartAppIfNeeded, which shows it again or
                                    // starts a new instance.
                                    restartAnyway = true;

                                    if (app.IsChrome() || app.IsEdge())
                                    {
                                        if (app.Hwnd != null && app.Hwnd != IntPtr.Zero)
                                        {
                                            // Hides the window.
                                            Win32ApiHelper.ShowWindow((IntPtr)app.Hwnd, (int)ShowWindowCommands.SW_HIDE);
                                        }
                                        else
                                        {
                                            // No window handle is known for this screen, so the
                                            // process's main window is asked to close instead.
                                            app.proc.CloseMainWindow();
                                        }
                                    }
                                    else if (app.PName.Contains("iexplore"))
                                    {
                                        app.proc.CloseMainWindow(); //no need to start iexplore: its already running just need to change the url. so I just send it the close command (the screenmanager will take care of not closing since same pid it will just change url.
                                    }
                                    else
                                    {
                                        // Any other app is fully restarted. The new process needs
                                        // no forced re-show, so the flag is cleared.
                                        restartAnyway = false;
                                        TerminateApp(ref app, sameApplication);
                                        StartAndMoveToScreen(ref nextApplicationInfo);
                                    }
                                }
                            }
                            else
                            {
                                // The new app is started and placed before the old one is
                                // terminated, so the screen is not left empty between them.
                                StartAndMoveToScreen(ref nextApplicationInfo);

                                if (app != null)
                                {
                                    TerminateApp(ref app);

                                }
                            }
                            // A failure to refresh the process view is ignored, so it never stops
                            // playback.
                            try
                            {
                                log.Info("Update GUI before Refresh process");
                                //update GUI before we refresh
                                ScreenManager.ScreenManager.RefreshProcesses();
                            }
                            catch (Exception)
                            {
                            }
                        }
                        else
                        {
                            //app not shown from pending apps.list since its in screen mode. so we need to move it to our current screen and front.
                            if (nextApplicationInfo.proc != null)
                            {
                                // Each window call is wrapped on its own, so one failing call does
                                // not skip the later placement steps.
                                try { ShowWindowAsync(nextApplicationInfo.proc.MainWindowHandle, (int)ShowWindowCommands.SW_MAXIMIZE); } catch { }

                                try
                                {
                                    ScreenManager.ScreenManager.SendWindowToScreen((int)nextApplicationInfo.PID, screen, nextApplicationInfo.HideIconInTaskbar, nextApplicationInfo.WindowStateMaximized, nextApplicationInfo.Hwnd);
                                }
                                catch { }

                                // Maximizes main window of process
                                ScreenManager.ScreenManager.setFocusOfRunningApp((int)nextApplicationInfo.PID);

                                // Gives the window time to settle before processes on this screen
                                // are collected and minimized.
                                Thread.Sleep(500);

                                // Minimize all apps on current screen except current app
                                IEnumerable<Process> processesOnScreen = Process.GetProcesses().Where(p => System.Windows.Forms.Screen.FromHandle(p.MainWindowHandle).WorkingArea == screen.ScreenWorkingArea);
                                // Every other process whose main window sits on this screen's
                                // working area is minimized, except the current app's PID and a
                                // process with one fixed name.
                                IEnumerable<Process> appsOnScreenExceptCurrent = processesOnScreen.Where(p => p.Id != nextApplicationInfo.PID.Value && p.ProcessName != "GOM");

                                foreach (Process process in appsOnScreenExceptCurrent)
                                {
                                    try { ShowWindowAsync(process.MainWindowHandle, (int)ShowWindowCommands.SW_MINIMIZE); } catch { }
                                }


                                // Restore current window through handle and bring it to front
                                bool successfullyMaximized = false;
                                // successfullyMaximized turns true once ShowWindow and
                                // ForceForegroundWindow return without throwing; their return
                                // values are not checked.
                                if (nextApplicationInfo.Hwnd != null)
                                {
                                    try
                                    {
                                        ShowWindow((IntPtr)nextApplicationInfo.Hwnd, (int)ShowWindowCommands.SW_RESTORE);

                                        ScreenManager.ScreenManager.ForceForegroundWindow((IntPtr)nextApplicationInfo.Hwnd);

                                        successfullyMaximized = true;
                                    }
                                    catch (Exception)
                                    {
                                        log.WarnFormat("Unable to maximize window handle {0} of proccess {1} ({2}). App's window handle set to Null.", nextApplicationInfo.Hwnd.Value, nextApplicationInfo.PID.Value, nextApplicationInfo.PName);
                                        // Clearing Hwnd makes later placement calls fall back to
                                        // the process's main window.
                                        nextApplicationInfo.Hwnd = null;
                                    }
                                }

                                // With no stored handle, or after a failure, focus is set by PID
                                // instead.
                                if (!successfullyMaximized)
                                {
                                    ScreenManager.ScreenManager.setFocusOfRunningApp((int)nextApplicationInfo.PID);
                                }

                                log.InfoFormat("App {0} was sent to screen {1} for duration of {2} from non automatic playlist", nextApplicationInfo.PName, screen.WindowsScreenIndex, nextApplicationInfo.TimeDuration);
                            }
                        }

                        // From here on, the watchdog, TimeLeft and the next round's
                        // sameApplication check all refer to this app.
                        app = nextApplicationInfo;
                    }

                    // Yields briefly before the next round starts.
                    Thread.Sleep(1);
                }
            }
            catch (Exception ex)
            {
                // Same split as in single-app mode: an abort from Stop is only logged, anything
                // else notifies, reports and stops playback.
                if (!(ex is ThreadAbortException))
                {
                    TrayIconService.Instance.ShowNotification(TrayIconNotificationConstants.UnexpectedError, ex.Message + Environment.NewLine + TrayIconNotificationConstants.PlaylistWillStop, 5, System.Windows.Forms.ToolTipIcon.Error);
                    ServerInteractionProvider.ReportErrorAsync(string.Format(ReportErrorMessages.StartingPlaylist, ex.Message), screen, ex, ErrorType.ClientError);
                    Stop();
                }

                log.ErrorFormat("exception in Scheduler , {0}. Trace: {1}", ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Serialises the app's links and display settings to JSON in a file named after its
        /// ScreenID in the launcher folder, creating the folder if needed. The launcher reads that
        /// file, and TerminateApp and setAppByIndex overwrite the same file with plain markers.
        /// Errors are logged and swallowed.
        /// </summary>
        public void WriteUrlForNextZenlelinChromeLauncherApplication(ApplicationInfo nextApplicationInfo)
        {
            try
            {
                log.Info("Starting to write url for next app");
                var fileFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), DesktopConstants.BravavanFolderName, DesktopConstants.ChromeLauncherFilesFolderName);
                // Each link is paired by index with Parameters, surrounding quotes trimmed, so
                // "\"x\"" becomes x. Parameters must have at least as many entries as
                // PlaylistItemLinks, or the index throws and nothing is written.
                var subLinks = nextApplicationInfo.PlaylistItemLinks.Select((link, index) => new ItemLinkViewModel
                {
                    Link = nextApplicationInfo.Parameters[index].Trim('"'),
                    ZoomLevel = link.ZoomLevel,
                    Duration = link.Duration,
                    RefreshInterval = link.RefreshInterval,
                    InnerItemDuration = link.InnerItemDuration,
                    InnerItemLinks = link.InnerItemLinks
                }).ToList();
                // Anonymous object whose property names become the JSON keys the launcher reads.
                var dto = new
                {
                    Items = subLinks,
                    IncognitoMode = nextApplicationInfo.IncognitoMode,
                    IsMuted = nextApplicationInfo.IsMuted,
                    IsContentStretched = nextApplicationInfo.IsContentStretched,
                    LayoutSplitViewType = nextApplicationInfo.LayoutSplitViewType,
                    Order = nextApplicationInfo.Order,
                    UseExactFolderDuration = nextApplicationInfo.UseExactFolderDuration,
                    RssConfigs = nextApplicationInfo.RssConfigs,
                    BordersSettings = nextApplicationInfo.BordersSettings,
                    Theme = nextApplicationInfo.Theme,
                };

                // Formatting.None keeps the whole payload on one line.
                var data = JsonConvert.SerializeObject(dto, Formatting.None);

                if (!Directory.Exists(fileFolderPath))
                {
                    Directory.CreateDirectory(fileFolderPath);
                }

                string fileName = Path.Combine(fileFolderPath, nextApplicationInfo.ScreenID);


                // Both branches replace the file's content. A new file is written through
                // WriteAllText and returns early, so the "written" log line only appears for files
                // that already existed; the StreamWriter path also appends a line break.
                if (!File.Exists(fileName))
                {
                    File.WriteAllText(fileName, data);
                    return;
                }
                else
                {
                    using (StreamWriter streamWriter = new StreamWriter(fileName, false))
                    {
                        streamWriter.WriteLine(data);
                        streamWriter.Close();
                    }
                }
                log.Info("Data written to file: " + fileName);
            }
            catch (Exception ex)
            {
                // Only the message is logged; the caller is not told the write failed.
                log.Error(ex.Message);
            }
        }

        /// <returns>
        /// true if nextApplicationInfo has changed/delay is passed,
        /// false-if nextApplicationInfo stay same and delay not ended.
        /// </returns>
        private bool IsTimeoutOrNextAppReady(ref ApplicationInfo next_app, bool restart_anyway = false)
        {
            // Returns true at once when content has stopped, leaving next_app null so the caller's
            // wait loop ends. Otherwise it sleeps 30 ms, runs the watchdog for the current app,
            // and reports true only when GetNextApp chose a switch. Exceptions count as "not
            // ready", so polling carries on.
            try
            {
                if (!IsContentRunning) return true;

                Thread.Sleep(30);

                if (app != null && app.IsAppWatchdogEnabled)
                {
                    RestartAppIfNeeded(restart_anyway);
                }

                ApplicationInfo nextApp = GetNextApp();
                if (nextApp != null)
                {
                    next_app = nextApp;
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                log.Error(string.Format("is_timeout_or_next_app_ready method error: {0}", ex));

                return false;
            }
        }

        /// <summary>
        /// Asks WMI's Win32_Process class for the parent process ID and opens that process. It
        /// throws when WMI returns no row, and Process.GetProcessById throws ArgumentException when
        /// the parent has already exited.
        /// </summary>
        private Process getProcParent(int PID)
        {
            var query = string.Format("SELECT ParentProcessId FROM Win32_Process WHERE ProcessId = {0}", PID);
            var search = new ManagementObjectSearcher("root\\CIMV2", query);
            var results = search.Get().GetEnumerator();
            if (!results.MoveNext()) throw new Exception("Huh?");

            var queryObj = results.Current;
            // WMI returns ParentProcessId as an unsigned 32-bit value, hence the uint unbox before
            // the int cast.
            var parentId = (uint)queryObj["ParentProcessId"];
            var parent = Process.GetProcessById((int)parentId);

            return parent;
        }

        /// <summary>
        /// Launches an app and waits until its window is on this screen. Apps whose lowercased path
        /// contains a listed name get name-specific pauses; everything else starts with no extra
        /// delay. Both paths hold the static start lock and repeat Make_sure_app_on_screen until it
        /// returns true; it returns true once content stops, so Stop ends the wait.
        /// </summary>
        private void StartAndMoveToScreen(ref ApplicationInfo appInfo, bool startOpt = false)
        {
            Thread.Sleep(1000);
            log.Info("Full path is " + appInfo.FullPath + ". Parameters: " + (appInfo.Parameters == null ? "none" : string.Join(" | ", appInfo.Parameters)) + ".");

            // Example: a path ending in "\vlc\vlc.exe" contains "vlc", so that entry picks the VLC
            // delays below.
            List<string> applicationsThatShouldBeStartedViaProcessStart = new List<string>()
            {
                "mawpowerpointlauncher",
                "vncviewer",
                "excel",
                "msedge",
                "vlc",
                "ZENLELINChromeLauncher"
            };

            string applicationPath = appInfo.FullPath.ToLower();

            try
            {
                string processToBeStarted = applicationsThatShouldBeStartedViaProcessStart.FirstOrDefault(x => applicationPath.Contains(x.ToLower()));

                if (processToBeStarted != null && applicationPath.Contains(processToBeStarted))
                {
                    // Both values go straight into Thread.Sleep, so they are milliseconds; a name
                    // without a case gives 0.
                    int freezeThreadBeforeStartingApp = GetFreezeTimeBeforeStartApp(processToBeStarted);
                    int freezeThreadAfterStartingApp = GetFreezeTimeAfterStartApp(processToBeStarted);

                    lock (_lockAppStart)
                    {
                        // An extra 1000 ms before starting msedge, on top of its other pauses.
                        if (processToBeStarted == "msedge") Thread.Sleep(1000);
                        StartApp(ref appInfo);
                        // The "before" delay is slept after StartApp returns and before the window
                        // is moved.
                        Thread.Sleep(freezeThreadBeforeStartingApp);
                        // List.Contains needs one parameter exactly equal to this whole string;
                        // the two switches split across separate entries do not match.
                        bool edgeHasLaunchParameterForKioskMode = processToBeStarted == "msedge" && appInfo.Parameters.Contains("--start-fullscreen --edge-kiosk-type=fullscreen");
                        if (edgeHasLaunchParameterForKioskMode)
                        {
                            FixEdgeFullScreenElements(appInfo);
                        }
                        while (!Make_sure_app_on_screen(ref appInfo)) ;
                        // The "after" delay follows placement, giving heavy apps time to finish
                        // loading on the screen.
                        Thread.Sleep(freezeThreadAfterStartingApp);

                        if (processToBeStarted == "msedge")
                        {
                            // With the kiosk parameter, the browser window is focused again;
                            // windows of other screens' kiosk browsers trigger further focus
                            // passes.
                            FixEdgeFullScreenMode(appInfo, edgeHasLaunchParameterForKioskMode);
                        }

                        // The viewer is placed a second time after a pause, with one more pause at
                        // the end.
                        if (processToBeStarted == "vncviewer")
                        {
                            Thread.Sleep(DesktopConstants.FreezeBetweenStartingBigRealVNC);
                            while (!Make_sure_app_on_screen(ref appInfo)) ;
                            Thread.Sleep(DesktopConstants.FreezeThreadTimeToRunRealVNC);
                        }
                    }
                }
                else
                {
                    lock (_lockAppStart)
                    {
                        // processToBeStarted is null here or did not pass the check above; the
                        // switch then falls to its default, giving 0 ms.
                        int freezeThreadAfterStartingApp = GetFreezeTimeAfterStartApp(processToBeStarted);
                        StartApp(ref appInfo);
                        while (!Make_sure_app_on_screen(ref appInfo)) ;
                        Thread.Sleep(freezeThreadAfterStartingApp);
                    }
                }
            }
            catch (Exception ex)
            {
                // Clearing IsContentRunning makes Make_sure_app_on_screen and the playback loops
                // wind down. The exception is rethrown so the calling thread reports it and calls
                // Stop.
                log.Error("Error in StartAndMoveToScreen method:", ex);
                log.Error($"applicationPath was: '{applicationPath}'");
                IsContentRunning = false;
                throw ex;
            }
        }

        /// <summary>
        /// Brings the process's main window to the foreground and focuses its screen with 100
        /// passed to FocusOnTheScreen. A process not yet known is skipped; errors are logged.
        /// </summary>
        private static void FixEdgeFullScreenElements(ApplicationInfo appInfo)
        {
            try
            {
                if (appInfo.proc != null)
                {
                    SetForegroundWindow(appInfo.proc.MainWindowHandle);
                    ScreenManager.ScreenManager.FocusOnTheScreen(appInfo.proc.MainWindowHandle, 100);
                }
            }
            catch (Exception ex)
            {
                log.Error("Error in StartAndMoveToScreen method:", ex);
            }
        }

        /// <summary>
        /// if we have to open edgem without focus it. Other way update and enforce opening only on focused screen
        /// </summary>
        /// <param name="appInfo">application</param>
        /// <param name="setCursorOnTargetScreen">if focus on sceen required</param>
        private static void FixEdgeFullScreenMode(ApplicationInfo appInfo, bool setCursorOnTargetScreen)
        {
            // Focuses this app once when asked. It then focuses this same app again for every
            // screen whose current app is a browser started with the kiosk parameter, so the
            // number of such screens sets how many extra passes run.
            try
            {
                if (setCursorOnTargetScreen)
                {
                    FixEdgeFullScreenElements(appInfo);
                }

                foreach (ScreenInfo1 info1 in ScreenManager.ScreenManager.ScreenInfoList)
                {
                    // The null-conditional chain gives null only when a link is missing, since
                    // MainWindowHandle itself is a non-null IntPtr; the Parameters check again
                    // needs one entry equal to the whole string.
                    bool edgeHasLaunchParameterForKioskMode = info1?.ContentManager?.CurrentApp?.proc?.MainWindowHandle != null && info1.ContentManager.CurrentApp.IsEdge() && info1.ContentManager.CurrentApp.Parameters.Contains("--start-fullscreen --edge-kiosk-type=fullscreen");
                    if (edgeHasLaunchParameterForKioskMode)
                    {
                        FixEdgeFullScreenElements(appInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error($"Exception in FixEdgeFullScreenMode: {ex}");
            }
        }


        /// <summary>
        /// Pause slept right after StartApp, keyed by the matched list entry; any other name,
        /// including null, gives 0.
        /// </summary>
        private int GetFreezeTimeBeforeStartApp(string appName)
        {
            switch (appName)
            {
                case "mawpowerpointlauncher":
                    return DesktopConstants.FreezeThreadTimeToRunPowerPoint;
                case "vncviewer":
                    return DesktopConstants.FreezeThreadTimeToRunRealVNC;
                case "excel":
                    return DesktopConstants.FreezeThreadTimeToRunExcel;
                case "vlc":
                    return DesktopConstants.FreezeThreadTimeToRunVLC;
                case "ZENLELINChromeLauncher":
                    return DesktopConstants.FreezeThreadTimeToRunMCL;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Pause slept after the window is placed; any other name, including null, gives 0.
        /// </summary>
        private int GetFreezeTimeAfterStartApp(string appName)
        {
            switch (appName)
            {
                case "chrome":
                    return DesktopConstants.FreezeThreadTimeToLoadChromeProcess;
                case "mawpowerpointlauncher":
                case "excel":
                    return DesktopConstants.FreezeBetweenStartingBigPpt;
                case "msedge":
                    return DesktopConstants.FreezeThreadTimeToLoadEdgeProcess;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Starts the process through ScreenManager and stores the result on appInfo. It returns
        /// without changes when content has stopped, when no process came back, or when the process
        /// exited and no replacement is found by name. A successful start also restarts the app's
        /// time slot.
        /// </summary>
        private void StartApp(ref ApplicationInfo appInfo, bool startOpt = false)
        {
            if (!IsContentRunning) return;
            GC.Collect();

            // For browser apps, the main window handles of every app on every screen are gathered,
            // so StartProcess can skip windows that already belong to someone. Example: two
            // screens each with one app that has a window give two handles; entries with no handle
            // are filtered out.
            List<IntPtr> handlesToIgnore = appInfo.IsEdge() ? ScreenManager.ScreenManager.ScreenInfoList?.SelectMany(sil => sil?.ContentManager?.Applications?.Select(a => a?.proc?.MainWindowHandle)).Where(handle => handle.HasValue).Select(handle => handle.Value).ToList() : null;
            ExecProcess execProcess = ScreenManager.ScreenManager.StartProcess(appInfo, startOpt, handlesToIgnore);
            Thread.Sleep(100);

            if (execProcess.Process != null)
            {
                // A process that exits at once is taken to have handed over to another instance.
                // The last process with the executable's file name takes its place.
                if (execProcess.Process.HasExited)
                {
                    execProcess.Process = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(appInfo.FullPath)).LastOrDefault();
                    if (execProcess.Process == null) return;
                }
            }
            else
            {
                return;
            }

            // Restarts the slot timer used by GetNextApp, TimeLeft and PerecentProgress, so a
            // watchdog restart also gives the app a full duration again.
            lastAppStartedSnapshot = DateTime.Now;
            appInfo.proc = execProcess.Process;
            // Make_sure_app_on_screen returns true at once for an app flagged here, so its window
            // is never moved.
            appInfo.AvoidSendingToScreen = !execProcess.SendToScreen;
            appInfo.PID = execProcess.Process.Id;

            if (execProcess.Process != null)
            {
                // Browser processes get 1000 ms more before the live process name is read.
                if (appInfo.PName.Contains("msedge"))
                {
                    Thread.Sleep(1000);
                }
                if (execProcess.Process.HasExited)
                {
                    execProcess.Process = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(appInfo.FullPath)).LastOrDefault();
                }
                else
                {
                    try
                    {
                        // Keeps PName in line with the process that is actually running; later
                        // checks in this class compare against it.
                        appInfo.PName = appInfo.proc.ProcessName;
                    }
                    catch (Exception e)
                    {
                        log.Error(e);
                    }
                }
            }  
        }

        /// <summary>
        /// Process.GetProcessById throws ArgumentException when no process has that ID, which is
        /// read here as "not running".
        /// </summary>
        private static bool IsApplicationRunning(ApplicationInfo appInfo)
        {
            try
            {
                Process.GetProcessById(appInfo.proc.Id);
                return true;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        /// <summary>
        /// Ends an app in a way chosen by its kind. The PowerPoint launcher and Edge apps get a
        /// close request. The launcher is told "stop" through its per-screen file. Browser windows
        /// are hidden or sent WM_CLOSE. Any other process is terminated outright. A pause follows,
        /// one second in total for iexplore.
        /// </summary>
        private void TerminateApp(ref ApplicationInfo myapp, bool isSameApp = false, bool stopProcess = false)
        {
            if (myapp?.proc != null)
            {
                // Publisher requirement - for powerpoint we need to stop its process 
                if (myapp.FullPath.ToLower().Contains("mawpowerpointlauncher"))
                {
                    // CloseMainWindow only sends a close request to the window, so the process can
                    // still run its own shutdown.
                    myapp.proc.CloseMainWindow();
                }
                else if (myapp.IsChromeLauncher())
                {
                    // The launcher process is not killed: it is re-resolved for this screen
                    // (through the field app) and then told to stop through its file.
                    MclHelper.FixChromeLauncherProcess(ref app, screen.ScreenID);

                    var fileFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), DesktopConstants.BravavanFolderName, DesktopConstants.ChromeLauncherFilesFolderName);

                    if (!Directory.Exists(fileFolderPath))
                    {
                        Directory.CreateDirectory(fileFolderPath);
                    }

                    string fileName = Path.Combine(fileFolderPath, screen.ScreenID);
                    // The per-screen launcher file is shared:
                    // WriteUrlForNextZenlelinChromeLauncherApplication writes settings JSON to it,
                    // "stop" is written here, and CheckIfMclHotFolderEnded and setAppByIndex use
                    // "FolderEnded" in it.
                    File.WriteAllText(fileName, "stop");
                }
                else if (myapp.IsEdge())
                {
                    // Main windows of every app in Applications that has one are asked to close,
                    // not only this app's.
                    if (Applications != null)
                    {
                        foreach (ApplicationInfo apps in Applications)
                        {
                            if (apps.proc != null && apps.proc.MainWindowHandle != IntPtr.Zero)
                                apps.proc.CloseMainWindow();
                        }
                    }
                    myapp.proc.CloseMainWindow();
                }
                else if (myapp.IsChrome())
                {
                    // Open windows are listed before the close; the list is read again after the
                    // close to check the result.
                    var windows = ScreenManager.ScreenManager.GetOpenWindowsFromPID(myapp.proc.Id);

                    Thread.Sleep(100);

                    if (app.Hwnd != null && app.Hwnd != IntPtr.Zero)
                    {
                        // Hiding keeps the process and window alive so the same app can be shown
                        // again without a restart.
                        if (isSameApp)
                        {
                            // Hides the window.
                            Win32ApiHelper.ShowWindow((IntPtr)app.Hwnd, (int)ShowWindowCommands.SW_HIDE);
                        }
                        else
                        {
                            // Busy-waits on a static flag shared with ScreenManager and other
                            // instances; it is set before the close and cleared right after it,
                            // and also in Make_sure_app_on_screen and Stop.
                            while (ScreenManager.ScreenManager.LockChromeOperations)
                            {
                                Thread.Sleep(1);
                            }
                            ScreenManager.ScreenManager.LockChromeOperations = true;
                            // Close hande in another case
                            // close via CloseMainWindow works unallowed for chrome - close app. shows red button
                            bool terminated = PostMessage((IntPtr)app.Hwnd, Win32ApiHelper.WM_CLOSE, IntPtr.Zero, IntPtr.Zero);

                            // PostMessage only queues WM_CLOSE, and the window list is read right
                            // away, so a window that closes a moment later is still logged as not
                            // closed.
                            windows = ScreenManager.ScreenManager.GetOpenWindowsFromPID(myapp.proc.Id);

                            // If app is not dead properly
                            if (!terminated || windows.Any(w => w.Key == (IntPtr)app.Hwnd))
                            {
                                log.ErrorFormat("Cannot close '{0}'!", app.FullPath);
                            }
                            ScreenManager.ScreenManager.LockChromeOperations = false;
                        }
                    }
                    else
                    {
                        app.proc.CloseMainWindow();
                    }
                }
                else
                {
                    // Exit code 0 with no close request to the window.
                    TerminateProcess(myapp.proc.Handle, 0);
                }

                Thread.Sleep(100);

                // iexplore gets 900 ms on top of the 100 ms above.
                if (myapp != null && myapp.PName.Contains("iexplore")) Thread.Sleep(900);
            }
        }

        /// <summary>
        /// Returns an app only when it is time to switch; null means keep the current one. The
        /// first call after Start picks Applications[0]. Later calls move to the next entry when
        /// the slot has run out, or for hot-folder apps when the launcher file reads "FolderEnded".
        /// Offline-only entries are skipped and deferred removals applied. Exceptions are logged
        /// and give null.
        /// </summary>
        private ApplicationInfo GetNextApp()
        {
            ApplicationInfo applicationInfo = null;

            try
            {
                if (!IsContentRunning) return null;

                if (Applications.Any())
                {
                    if (currentAppId != null)
                    {
                        int maxIndex = Applications.Count - 1;
                        var currentApp = Applications.FirstOrDefault(x => x.ID == currentAppId);

                        //checking if app change time has come
                        if ((!currentApp.UseExactFolderDuration && DateTime.Now - lastAppStartedSnapshot > currentApp.TimeDuration) || (currentApp.UseExactFolderDuration && CheckIfMclHotFolderEnded()))
                        {
                            // Example: a 30 s item started at 10:00:00 triggers a switch on the
                            // first poll after 10:00:30.
                            int currentAppIndex = Applications.IndexOf(currentApp);
                            // Wraps around: with 3 entries, index 2 moves on to 0.
                            int nextAppIndex = currentAppIndex == maxIndex ? 0 : currentAppIndex + 1;

                            applicationInfo = Applications[nextAppIndex];

                            //checking if next app is not available - skipping app without internet
                            while (applicationInfo.SkipIfNoInternet && !HttpManagement.HttpManager.CheckForInternetConnection())
                            {
                                // Each pass checks the connection again and moves one entry
                                // further, wrapping at the end.
                                nextAppIndex = nextAppIndex == maxIndex ? 0 : nextAppIndex + 1;
                                applicationInfo = Applications[nextAppIndex];
                            }

                            // Deferred removals from RemoveApp take effect now, which can shift
                            // the indexes below.
                            Applications.RemoveAll(app => procrastinatedDeleting.Contains(app.ID.Value));

                            if (Applications.Count <= nextAppIndex)
                            {
                                // Example: 3 entries with current index 1 deferred for removal and
                                // next index 2. After the removal 2 entries remain, so index 1 is
                                // used, which now holds the former third entry.
                                nextAppIndex = currentAppIndex;
                            }

                            // The ID and the returned app are read again from the list after
                            // removal, so the slot timer restarts for whatever entry now sits at
                            // that index.
                            currentAppId = Applications[nextAppIndex].ID;
                            lastAppStartedSnapshot = DateTime.Now;
                            applicationInfo = Applications[nextAppIndex];

                            // Zenlelin_Chrome_Launcher app, items and its settings synchronization from updated playlist
                            PlaylistItem playlistItem = screen.AssignedPlaylist?.PlaylistItems?.FirstOrDefault(pi => pi.Id == applicationInfo?.ID);
                            // RSS and border settings are refreshed from the screen's assigned
                            // playlist item with the same ID; both become null when no such item
                            // exists.
                            applicationInfo.RssConfigs = playlistItem?.RssConfigs;
                            applicationInfo.BordersSettings = playlistItem?.BordersSettings;
                        }
                    }
                    else
                    {
                        int maxIndex = Applications.Count - 1;
                        // This local index shadows the field. It starts at 1 when there is more
                        // than one app and only steers the offline-skipping loop; the field keeps
                        // Applications[0]'s ID.
                        int currentAppId = maxIndex > 0 ? 1 : 0;

                        this.currentAppId = Applications[0].ID;
                        lastAppStartedSnapshot = DateTime.Now;
                        applicationInfo = Applications[0];
                        //checking if the first app is not available - skipping app without internet
                        while (applicationInfo.SkipIfNoInternet && !HttpManagement.HttpManager.CheckForInternetConnection() && Applications.Any(app => !app.SkipIfNoInternet))
                        {
                            currentAppId = currentAppId == maxIndex ? 0 : currentAppId + 1;
                            applicationInfo = Applications[currentAppId];
                        }
                    }

                    // Only non-browser apps have their file parameters touched.
                    if (applicationInfo != null && !applicationInfo.IsEdge() && !applicationInfo.IsChrome()) UpdateLastAccessTime(applicationInfo.Parameters);
                }


            }
            catch (Exception ex)
            {
                log.Error("GetNextApp method exception: " + ex.Message);
                return null;
            }

            return applicationInfo;
        }

        /// <summary>
        /// True only when the per-screen launcher file holds exactly "FolderEnded". JSON, "stop", a
        /// missing file or a read error all give false.
        /// </summary>
        private bool CheckIfMclHotFolderEnded()
        {
            try
            {
                var fileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), DesktopConstants.BravavanFolderName, DesktopConstants.ChromeLauncherFilesFolderName, screen.ScreenID);

                var readText = File.ReadAllText(fileName);

                return readText == "FolderEnded";
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Marks media files as just used. For each parameter without "http", the text up to the
        /// last double quote is taken and stripped of quotes, and the file's last access time is
        /// set to now. Example: "\"C:\m\a.mp4\"" becomes C:\m\a.mp4. A parameter with no quote
        /// makes Substring throw, which stops the loop for the remaining parameters.
        /// </summary>
        private void UpdateLastAccessTime(List<string> parameters)
        {
            try
            {
                for (int i = 0; i < parameters.Count; i++)
                {
                    if (parameters[i].Contains("http")) continue;

                    // The path is worked out on a local copy, and this original value is written
                    // back below.
                    string paramForReseting = parameters[i];

                    string param = paramForReseting.Substring(0, paramForReseting.LastIndexOf("\""));
                    param = param.Replace("\"", "");
                    string path = Path.GetDirectoryName(param);
                    string fileName = Path.GetFileName(param);
                    string fullFilePath = Path.Combine(path, fileName);
                    if (fullFilePath != null)
                    {
                        File.SetLastAccessTime(fullFilePath, DateTime.Now);
                    }

                    parameters[i] = paramForReseting;
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
                return;
            }
        }

        /// <summary>
        /// Makes up to 5 placement passes. It returns true when content stopped or the app must not
        /// be moved, when the process is gone, when the window's monitor matches this screen, or on
        /// the fifth miss of an ignore-list app. It returns false after 5 misses or on an
        /// exception, and StartAndMoveToScreen then simply calls it again.
        /// </summary>
        private bool Make_sure_app_on_screen(ref ApplicationInfo myapp, bool bring_to_front = false, int tryCount = 1)
        {
            bool result = false;
            int LoopCounter = 0;
            while (LoopCounter < 5)
            {
                // Returning true here lets StartAndMoveToScreen's wait end as soon as Stop clears
                // IsContentRunning.
                if(!IsContentRunning || myapp.AvoidSendingToScreen)
                {
                    //App was closed. To prevent app dublicates after start new content we stop loop and return true
                    result = true;
                    break;
                }
                var IsChrome = myapp.IsChrome();
                var IsChromeLauncher = myapp.IsChromeLauncher();
                var IsEdge = myapp.IsEdge();
                Thread.Sleep(50);

                if (IsChrome || IsEdge)
                {
                    // Browser processes are re-resolved for this screen first, which may replace
                    // myapp.proc through the ref.
                    ScreenManager.ScreenManager.FixBrowserProcess(ref myapp, screen.ScreenID, 0, "Make_sure_app_on_screen");
                }
                if (IsChromeLauncher)
                {
                    log.Info("Chrome launcher process INFO: Call fix process in make sure app on screen.");
                    // Parameters are validated first, because each link is paired with the
                    // parameter at the same index.
                    var validParameters = ScreenManager.ScreenManager.ParametersValidate(myapp.Parameters);

                    var subLinks = myapp.PlaylistItemLinks.Select(((link, index) => new ItemLinkViewModel
                    {
                        Link = validParameters[index].Trim('"'),
                        ZoomLevel = link.ZoomLevel,
                        Duration = link.Duration,
                        RefreshInterval = link.RefreshInterval,
                        InnerItemDuration = link.InnerItemDuration,
                    })).ToList();

                    var arguments = $"{subLinks} {DesktopConstants.FilePrefix}{myapp.ScreenID}";

                    var enviromentFilePath = ScreenManager.ScreenManager.GetSafeFullPath(myapp.FullPath);

                    var startInfo = new ProcessStartInfo(enviromentFilePath, arguments)
                    {
                        UseShellExecute = false,
                    };

                    // The launcher's process is re-resolved for this screen through the ref, which
                    // may replace myapp's process.
                    MclHelper.FixChromeLauncherProcess(ref myapp, myapp.ScreenID);
                }

                // For these two process names, the code waits until the main window handle is
                // known and stores it as Hwnd before placing the window.
                if (myapp.PName == "FoxitReader" || myapp.PName == "ZENLELINPowerPointlauncher")
                {
                    Thread.Sleep(DesktopConstants.FreezeThreadTime);
                    WaitForMainWindowHandle(myapp);
                    log.Error($"Process main window handle has value: {myapp.proc.MainWindowHandle} after loops.");
                }

                // Nothing is left to place, so true ends the caller's wait; browser apps also
                // release the shared lock flag.
                if (!myapp.PID.HasValue || myapp.proc == null || myapp.proc.HasExited)
                {
                    // For paths containing that fixed name, the first running process with the
                    // same process name is adopted.
                    if (myapp.FullPath.Contains("Novisign Player") && Process.GetProcessesByName(myapp.proc.ProcessName).Any())
                    {
                        try
                        {
                            myapp.proc = Process.GetProcessesByName(myapp.proc.ProcessName).First();
                        }
                        catch (Exception)
                        {
                        }
                    }
                    if (IsChrome || IsEdge)
                    {
                        ScreenManager.ScreenManager.LockChromeOperations = false;
                    }
                    log.ErrorFormat("Inside make_sure_app_on_screen - Process not availbale in screen {0}", screen.WindowsScreenIndex);
                    result = true;
                    break;
                }

                try
                {
                    string appName = myapp.PName;

                    // Apps on the sync list signal ScreenManager.SendingEvent and wait up to 3000
                    // ms on it before being moved.
                    if (IsAutomatic && !string.IsNullOrEmpty(appName) && AppsNeedingSync.Any(a => a.Contains(appName.ToLower())))
                    {
                        ScreenManager.ScreenManager.SendingEvent.Set();
                        ScreenManager.ScreenManager.SendingEvent.WaitOne(3000);
                    }
                    log.Info("Chrome issue INFO: before send window to screen.");

                    // SendWindowToScreen reports whether a window was actually moved; false is
                    // only logged, and the bounds check below still decides the result.
                    bool sentToScreen = ScreenManager.ScreenManager.SendWindowToScreen((int)myapp.PID, screen, myapp.HideIconInTaskbar, myapp.WindowStateMaximized, myapp.Hwnd);

                    

                    if (sentToScreen)
                    {
                        log.InfoFormat("App {0} was sent to screen {1} for duration of {2}", myapp.PName, screen.WindowsScreenIndex, myapp.TimeDuration);
                    }
                    else
                    {
                        log.WarnFormat("App {0} was NOT sent to screen {1}: there was no window to move. {2}", myapp.PName, screen.WindowsScreenIndex, DescribeProcessExit(myapp.proc));
                    }

                    // The pauses add up: an app on both lists waits 1500 ms in total.
                    if (IsAutomatic && !string.IsNullOrEmpty(appName))
                    {
                        if (AppsNeeding1SecDelay.Any(a => a.Contains(appName.ToLower())))
                        {
                            Thread.Sleep(1000);
                        }
                        if (AppsNeedingSync.Any(a => a.Contains(appName.ToLower())))
                        {
                            Thread.Sleep(500);
                        }
                    }

                    if (bring_to_front)
                    {
                        SetForegroundWindow(myapp.proc.Handle);
                    }
                    if (IsChrome || IsEdge)
                    {
                        ScreenManager.ScreenManager.LockChromeOperations = false;
                    }
                    // GetBounds returns the bounds of the monitor holding the window, not the
                    // window's own rectangle. It is compared with the screen's bounds, or its
                    // height is checked against the screen height minus the default task panel
                    // height.
                    var appWorkingArea = GetBounds(myapp);
                    bool anyValuesMatch = DoesTheSystemSendWrongData(appWorkingArea.Height, screen.ScreenBounds.Height);
                    // The non-short-circuit | is harmless here, since both operands are already
                    // computed.
                    if (appWorkingArea == screen.ScreenBounds | anyValuesMatch)
                    {
                        // A successful placement signals SendingEvent, which waiting sync-list
                        // placements listen for.
                        ScreenManager.ScreenManager.SendingEvent.Set();
                        if (IsChromeLauncher)
                        {
                            log.InfoFormat("ChromeLauncher sent and recognized as succesfully landed on screen. Title is {9}. ScreenId is {10}. Process Id is {6}. MaindWindowHandle is {7}. app Hwnd is {8}. appWorkingArea.X is {0}, appWorkingArea.Y is {1}. Screen.ScreenWorkingArea.X is {2}. Screen.ScreenWorkingArea.Y is {3}. Screen.ScreenBounds.X is {4}. Screen.ScreenBounds.Y is {5}.", appWorkingArea.X, appWorkingArea.Y, screen.ScreenWorkingArea.X, screen.ScreenWorkingArea.Y, screen.ScreenBounds.X, screen.ScreenBounds.Y, myapp.proc.Id, myapp.proc.MainWindowHandle, myapp.Hwnd.HasValue ? myapp.Hwnd.Value.ToString() : "NoValue", myapp.Title, myapp.ScreenID);

                        }
                        result = true;
                        break;
                    }
                }
                catch (Exception e)
                {
                    // False here makes StartAndMoveToScreen call this method again from the start.
                    log.ErrorFormat("Exception has been thrown in make_sure_app_on_screen function while handling App {0}. Exception detailes: {1}", myapp.PName, e.Message);
                    result = false;
                    break;
                }

                log.InfoFormat("make_sure_app_on_screen is false without exceptions for app {0}", myapp.PName);

                string appName_ = myapp.PName.ToLower();
                // Trace with tryCount starting at 1: misses on passes 1 to 4 raise it to 5, and
                // the fifth miss returns true instead of finishing the loop with false.
                if (AppsWithScreenWorkingAreaIgnore.Any(a => appName_ == a))
                {
                    if(tryCount == 5)
                    {
                        log.InfoFormat("App is in AppsWithScreenWorkingAreaIgnore list. Tried to send {0} times without sucess. Return true.", 5);
                        result = true;
                        break;
                    }
                    log.InfoFormat("App is in AppsWithScreenWorkingAreaIgnore list. Trying to resend. Attempt #{0}.", tryCount);
                    tryCount++;
                }

                // Without a match, the loop tries again until 5 passes have been used.
                LoopCounter++;
            }
            return result;
        }

        /// <summary>
        /// Builds the reason used in the "not sent to screen" warning. ExitCode, ExitTime and
        /// StartTime can throw when the information is not available, and the catch turns that into
        /// a message. Example: exit code 1 after 2.46 s reads "exited with code 1 after running for
        /// 2.5 s."
        /// </summary>
        private static string DescribeProcessExit(Process process)
        {
            try
            {
                if (process == null)
                {
                    return "The process is not known.";
                }
                else if (!process.HasExited)
                {
                    return "The process is still running.";
                }
                else
                {
                    return $"The process exited with code {process.ExitCode} after running for {(process.ExitTime - process.StartTime).TotalSeconds:0.0} s.";
                }
            }
            catch (Exception ex)
            {
                return "The exit info of the process is not available (" + ex.Message + ").";
            }
        }

        /// <summary>
        /// Process caches MainWindowHandle, so Refresh is called on each poll. The loop ends when a
        /// handle appears or after MaxLoopCountForFixHandle polls, and the final value, possibly
        /// zero, is stored as Hwnd.
        /// </summary>
        private void WaitForMainWindowHandle(ApplicationInfo currentApplication)
        {
            int counter = 0;
            bool isHandleZero;
            do
            {
                Thread.Sleep(DesktopConstants.WaitingForHandleTime);
                currentApplication.proc.Refresh();
                counter++;
                // The counter ends the loop even while the handle is still zero.
                isHandleZero = currentApplication.proc.MainWindowHandle == IntPtr.Zero && counter < DesktopConstants.MaxLoopCountForFixHandle;
            } while (isHandleZero);
            currentApplication.Hwnd = currentApplication.proc.MainWindowHandle;
            log.Error($"Counter value: {counter}");
        }

        private bool DoesTheSystemSendWrongData(int appWorkingAreaHeight, int screenWorkingAreaHeight)
        {
            // True when the height differs from the screen's by exactly the default task panel
            // height; Make_sure_app_on_screen then accepts the window as placed. Callers pass
            // ScreenBounds.Height as the second argument.
            bool any = appWorkingAreaHeight == screenWorkingAreaHeight - GeneralConstants.DefaultTaskPanelHeight;
            log.Info($"DoesTheSystemSendWrongData returned {any}. screenWorkingAreaHeight: {screenWorkingAreaHeight}. appWorkingAreaHeight: {appWorkingAreaHeight}");
            return any;
        }
        /// <summary>
        /// Uses the stored Hwnd when set, otherwise the process's main window, and returns that
        /// monitor's working area, which excludes the taskbar.
        /// </summary>
        private Rectangle GetWorkingArea(ApplicationInfo myapp)
        {
            System.Drawing.Rectangle workingArea = System.Windows.Forms.Screen.FromHandle(myapp.Hwnd != null ? (IntPtr)myapp.Hwnd : myapp.proc.MainWindowHandle).WorkingArea;
            log.Info($"GetWorkingArea returned {workingArea}");
            return workingArea;
        }

        /// <summary>
        /// Same handle choice as GetWorkingArea, but returns the monitor's full bounds, which
        /// Make_sure_app_on_screen compares with the screen's bounds.
        /// </summary>
        private Rectangle GetBounds(ApplicationInfo myapp)
        {
            System.Drawing.Rectangle bounds = System.Windows.Forms.Screen.FromHandle(myapp.Hwnd != null ? (IntPtr)myapp.Hwnd : myapp.proc.MainWindowHandle).Bounds;
            log.Info($"GetWorkingArea returned {bounds}");
            return bounds;
        }

        /// <summary>
        /// Check is app still closed and restart it if needed.
        /// </summary>
        /// <param name="restart_anyway">Close app even if its responding</param>
        private void RestartAppIfNeeded(bool restart_anyway)
        {

            // A non-browser process that is still running needs nothing, so the method returns
            // early. Browser apps always go on to the full check, because their processes can
            // outlive the window being shown.
            if (app.proc != null)
            {
                if (!app.IsEdge() && !app.IsChrome())
                {
                    app.proc.Refresh();
                }
                if (!app.proc.HasExited && !(app.IsChrome() || app.IsEdge()))
                {
                    return;
                }
            }

            // Restart happens only in automatic mode with both firstapp and app set. It also needs
            // one of: restart_anyway, no process, an exited process, an unresponsive browser, or a
            // zero main window handle. When the process is null, the short-circuit stops before
            // MainWindowHandle is read.
            if (IsAutomatic && firstapp != null && app != null && (!(!restart_anyway && app.proc != null && !app.proc.HasExited && (!(app.IsChrome() || app.IsEdge()) || app.proc.Responding)) || app.proc.MainWindowHandle == IntPtr.Zero))
            {
                // app crashed/closed/hide/unresponding - restart                
                log.Info("RestartAppIfNeeded triggered, inside if statement");
                log.Info($"some info: restart_anyway - {restart_anyway}, IsAutomatic - {IsAutomatic}");
                if (app.proc != null)
                {
                    log.Info($"process not null. app.proc.HasExited - {app.proc.HasExited}");
                }
                // Pairs with the SW_HIDE in StartPlayingPlaylist: a browser window hidden for a
                // repeat showing is simply shown again.
                if (restart_anyway && app.Hwnd != null && (app.IsChrome() || app.IsEdge()))
                {
                    Win32ApiHelper.ShowWindow((IntPtr)app.Hwnd, (int)ShowWindowCommands.SW_SHOW);
                }
                else
                {
                    // Start another instance
                    app.Hwnd = null;
                    // Hwnd is cleared so the new instance's window is looked up afresh; StartApp
                    // also restarts the app's time slot.
                    StartAndMoveToScreen(ref app);
                }
                try
                {
                    ScreenManager.ScreenManager.RefreshProcesses();
                }
                catch (Exception ex)
                {
                    log.Error(ex);
                }
            }
        }

        /// <summary>
        /// Pushes the process's open window handles; popping returns them in reverse of their
        /// enumeration order.
        /// </summary>
        private Stack<IntPtr> GetOpenWindowsStack(int processID)
        {
            Stack<IntPtr> openWindowsStack = new Stack<IntPtr>();
            var openWindowsDictionary = ScreenManager.ScreenManager.GetOpenWindowsFromPID(processID).Keys;
            foreach (IntPtr p in openWindowsDictionary)
            {
                openWindowsStack.Push(p);
            }
            return openWindowsStack;
        }

        /// <summary>
        /// Rebuilds Applications for the mode already set by Start. SingleApp mode needs exactly
        /// one entry, stores it in app and firstapp, and leaves Applications empty. Other modes
        /// rotate the list to continue after the current app and add the entries (Schedule and
        /// Playlist only). In non-automatic mode, entries are first matched to running processes
        /// and dropped when none is found.
        /// </summary>
        private void update_scheduler_apps(List<ApplicationInfo> applist, bool jump_to_next_app = true)
        {
            Applications.Clear();

            TimeSpan? duration = null;

            TimeSpan tmp_total_scheduler_duration = new TimeSpan();

            // Aliases the input list unless the rotation below builds a new one.
            List<ApplicationInfo> applistCopy = applist;

            //RotationP-STUFF: mode single don't use external exe. agree with Automation playlist.
            //Also, now single app has IsAutomatic Mode, so old way "if (ScheduleContentMode == ScheduleContentMode.Playlist)" didn't work
            if (ContentMode == ScreenContentMode.SingleApp)
            {
                if (applistCopy.Skip(1).Any())
                {
                    throw new Exception(ExceptionMessagesDesktopConstants.StartingSingleAppSchedulerWithMoreThanOneApp);
                }
                app = applistCopy.First();
                firstapp = app;
            }
            else
            {
                if (app != null)
                {
                    ApplicationInfo current_app = applist.FirstOrDefault(a => a.ID == app.ID);
                    if (current_app != null)
                    {
                        applistCopy = new List<ApplicationInfo>();
                        int index = applist.IndexOf(current_app);
                        // Example: [A,B,C,D] with C current gives to = 3, so the list becomes
                        // [D,A,B,C]; with jump_to_next_app false it becomes [C,D,A,B].
                        int to = jump_to_next_app ? (index == applist.Count - 1 ? 0 : index + 1) : index;
                        for (int i = to; i < applist.Count; i++) applistCopy.Add(applist[i]);
                        for (int i = 0; i < to; i++) applistCopy.Add(applist[i]);
                    }
                }

                // Remove from the list processes closed manually
                foreach (ApplicationInfo a in applistCopy)
                {
                    // In non-automatic mode, apps are not started but adopted, so each one needs a
                    // process that is already running.
                    if (a.proc == null && !IsAutomatic)
                    {
                        Process process = null;
                        // The stored app-to-PID mapping is tried first; an exited or missing
                        // process raises ArgumentException, and the stale mapping entry is then
                        // removed.
                        if (ScreenManager.ScreenManager.AppToProcIDMapping != null && a.ID.HasValue && ScreenManager.ScreenManager.AppToProcIDMapping.ContainsKey(a.ID.Value))
                        {
                            try
                            {
                                Process processCandidate = Process.GetProcessById(ScreenManager.ScreenManager.AppToProcIDMapping[(int)a.ID]);

                                if (!processCandidate.HasExited)
                                {
                                    process = processCandidate;
                                }
                                else
                                {
                                    throw new ArgumentException();
                                }
                            }
                            catch (ArgumentException)
                            {
                                ScreenManager.ScreenManager.AppToProcIDMapping.Remove(a.ID.Value);
                            }
                        }

                        if (process == null)
                        {
                            // Fallback by executable name: the first process whose window title
                            // contains any of the app's parameters is preferred, otherwise the
                            // first process with that name.
                            Process[] processesByName = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(a.FullPath));
                            process = processesByName.FirstOrDefault(proc => !string.IsNullOrEmpty(proc.MainWindowTitle) && a.Parameters.Any(param => proc.MainWindowTitle.Contains(param)));

                            if (process == null)
                            {
                                process = processesByName.FirstOrDefault();
                            }
                        }

                        if (process != null)
                        {
                            a.proc = process;
                            a.PID = process.Id;
                            a.PName = process.ProcessName;
                            a.Title = process.MainWindowTitle;
                        }
                        else
                        {
                            // An app with no running process is not added to Applications.
                            continue;
                        }
                    }

                    if (ContentMode == ScreenContentMode.Schedule)
                    {
                        Applications.Add(a);
                    }
                    else if (ContentMode == ScreenContentMode.Playlist)
                    {
                        TimeSpan temp = duration ?? tmp_total_scheduler_duration;
                        Applications.Add(a);
                        duration = temp.Add(a.TimeDuration);
                        tmp_total_scheduler_duration = (TimeSpan)duration;
                    }
                }

                var handlesMap = new Dictionary<int, Stack<IntPtr>>();
                try
                {
                    // When several entries share one PID (one process showing several items), each
                    // should get its own window. The map keeps only PIDs used by more than one
                    // entry and holds a stack of that process's open windows. Any exception leaves
                    // the map empty.
                    handlesMap = applistCopy.Where(ai => ai.PID != null && ai.PID > 0)
                                        .GroupBy(ai => ai.PID)
                                        .Where(g => g.Skip(1).Any())
                                        .ToDictionary(g => g.First().PID.Value, g => GetOpenWindowsStack(g.First().PID.Value));
                }
                catch (Exception)
                {
                }

                if (handlesMap.Any())
                {
                    foreach (ApplicationInfo a in Applications)
                    {
                        if (a.PID.HasValue && handlesMap.ContainsKey(a.PID.Value) && handlesMap[a.PID.Value].Any())
                        {
                            // Example: two entries with PID 500 and windows h1, h2 enumerated in
                            // that order; the first entry in Applications pops h2 and the second
                            // h1.
                            a.Hwnd = handlesMap[a.PID.Value].Pop();
                        }
                    }
                }
            }
        }

        #endregion

        #region SchedulerCalendarLogic

        public Schedule _Schedule => this.currentSchedule;
        #region SchedulerTimerLogic

        /// <summary>
        /// Reloads the schedules of the screen and rebuilds their triggers.
        /// </summary>
        public void SynchSchedulesWithLocalData()
        {
            // Returns early when the screen has no ID. Both trigger collections are rebuilt from
            // scratch, and SetNextScheduleTriggers may delete expired schedules from the
            // repository along the way.
            log.Info($"SynchSchedulesWithLocalData triggered for screen {screen.Name}");
            if (screen.ScreenID == null) return;
            List<Schedule> schedulesByScreen = _unitOfWork.SchedulesRepository.GetByScreen(screen.ScreenID);
            // Reset all triggers
            ScheduleTriggers = new List<ScheduleTrigger>();
            ScheduleTriggersQueue = new Queue<ScheduleTrigger>();
            foreach (Schedule schedule in schedulesByScreen)
            {
                SetNextScheduleTriggers(schedule);
            }
            // Distinct just for safety. Theoretically it is not possible, but just in case
            ScheduleTriggers = ScheduleTriggers.Distinct().ToList();
            // OrderBy is stable, so triggers with equal times keep the order in which they were
            // created.
            ScheduleTriggersQueue = new Queue<ScheduleTrigger>(ScheduleTriggersQueue.OrderBy(x => x.TriggerTime));

            log.Info($"Some info about triggers in queue:");
            foreach (ScheduleTrigger trigger in ScheduleTriggersQueue)
            {
                log.Info($"TokenEvent - {trigger.TokenEvent}, TriggerTime - {trigger.TriggerTime}, MonitorHandler - {trigger.Schedule.MonitorHandler}");
            }
        }

        /// <summary>
        /// Runs on the timer thread. An empty queue returns with the timer still running. Otherwise
        /// the timer is stopped while a trigger is handled, so a long StartContent or Stop cannot
        /// overlap the next tick, and restarted afterwards even after an exception.
        /// </summary>
        private void CalendarTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (ScheduleTriggersQueue.Count == 0)
            {
                return;
            }
            CalendarTimer.Stop();

            try
            {
                // Any triggers whose times have come
                ScheduleTrigger trigger = RemoveNotNeededTriggers(ScheduleTriggersQueue.Peek());

                // At most one due trigger is handled per tick; further due triggers wait for the
                // following ticks, about one second apart.
                if (trigger != null && trigger.TriggerTime <= DateTime.Now)
                {
                    log.Info($"Trigger is ready. From overall {ScheduleTriggersQueue.Count} triggers");
                    log.Info($"Trigger to be launched: TokenEvent - {trigger.TokenEvent}, TriggerTime - {trigger.TriggerTime}, MonitorHandler - {trigger.Schedule.MonitorHandler}");
                    // Drops the queue head, which is the trigger returned by
                    // RemoveNotNeededTriggers.
                    if (ScheduleTriggersQueue != null && ScheduleTriggersQueue.Any()) { ScheduleTriggersQueue.Dequeue(); };
                    if (trigger.TokenEvent == TokenEvent.Start)
                    {
                        OnStartScheduledPlaylist(trigger);
                    }
                    else if (trigger.TokenEvent == TokenEvent.Stop)
                    {
                        OnStopScheduledPlaylist(trigger);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }

            CalendarTimer.Start();
        }

        ///<summary> 
        /// Skips the triggers whose time has already passed: every trigger older than the latest due one
        /// is handled as a stop event and dropped. A due start trigger while the current schedule is started,
        /// or a due stop trigger while it is stopped, is cleaned up as well.
        /// Returns the next trigger to handle, or null when the queue is empty.
        /// </summary> 
        private ScheduleTrigger RemoveNotNeededTriggers(ScheduleTrigger trigger)
        {
            // Example: queue [S1 start 9:00, S1 stop 10:00, S2 start 11:00] at 11:00:30. The
            // latest due trigger is S2 start. Both S1 triggers are older, so each is passed to
            // OnStopScheduledPlaylist, which queues S1's next triggers, and then dequeued. S2
            // start is returned.
            DateTime targetTime = DateTime.Now;
            ScheduleTrigger lastTrigger = ScheduleTriggersQueue.Where(x => x.TriggerTime <= targetTime).LastOrDefault();

            if (lastTrigger != null)
            {
                while (trigger.TriggerTime < lastTrigger.TriggerTime)
                {
                    OnStopScheduledPlaylist(trigger);
                    ScheduleTriggersQueue.Dequeue();
                    if (ScheduleTriggersQueue != null && ScheduleTriggersQueue.Any())
                    {
                        trigger = ScheduleTriggersQueue.Peek();
                    }
                    else
                    {
                        trigger = null;
                    }
                }
            }

            // A due start for a schedule that is already started, or a due stop for one already
            // stopped, is dropped without being handled; the new head is returned even when it is
            // not yet due, and the caller checks its time.
            bool isNeededForRemovingStartTrigger =
                (trigger.TokenEvent == TokenEvent.Start && trigger.TriggerTime <= DateTime.Now && currentSchedule?.ScheduleStatus == ScheduleState.Started);

            bool isNeededForRemovingStopTrigger =
                (trigger.TokenEvent == TokenEvent.Stop && trigger.TriggerTime <= DateTime.Now && currentSchedule?.ScheduleStatus == ScheduleState.Stopped);

            if (isNeededForRemovingStartTrigger)
            {
                log.Info($"cleaned up {trigger.TokenEvent} trigger");
                ScheduleTriggersQueue.Dequeue();
                if (ScheduleTriggersQueue != null && ScheduleTriggersQueue.Any())
                {
                    trigger = ScheduleTriggersQueue.Peek();
                }
                else
                {
                    trigger = null;
                }
            }
            else if (isNeededForRemovingStopTrigger)
            {
                log.Info($"cleaned up {trigger.TokenEvent} trigger");
                ScheduleTriggersQueue.Dequeue();
                if (ScheduleTriggersQueue != null && ScheduleTriggersQueue.Any())
                {
                    trigger = ScheduleTriggersQueue.Peek();
                }
                else
                {
                    trigger = null;
                }
            }

            return trigger;
        }

        #endregion

        #region SchedulerCalendarLogik
        /// <summary>
        /// In Schedule mode, the running schedule is pushed so it can resume when this one stops.
        /// ContentMode is only Schedule after a resume through Start in OnStopScheduledPlaylist,
        /// since StartContent chooses SingleApp or Playlist.
        /// </summary>
        private void OnStartScheduledPlaylist(ScheduleTrigger trigger)
        {
            if (ContentMode == ScreenContentMode.Schedule)
            {
                if (currentSchedule != null)
                {
                    InterruptedSchedulesStack.Push(currentSchedule);
                }
            }

            StartContent(trigger.Schedule.Playlist);
            // Assigned after StartContent, because the Stop inside it clears currentSchedule.
            currentSchedule = trigger.Schedule;
            currentSchedule.ScheduleStatus = ScheduleState.Started;
        }

        /// <summary>
        /// First queues the schedule's next occurrence. It then marks the current schedule stopped
        /// and stops content only when that schedule is the one ending. After that it tries
        /// interrupted schedules newest first, resuming the first whose last stop time has not
        /// passed.
        /// </summary>
        private void OnStopScheduledPlaylist(ScheduleTrigger trigger)
        {
            SetNextScheduleTriggers(trigger.Schedule);

            //  if schedule stopped manually somewhere else. Ignore
            if (currentSchedule == null)
            {
                log.Info("The schedule was stopped manually");
                return;
            }
            currentSchedule.ScheduleStatus = ScheduleState.Stopped;

            if (IsContentRunning && currentSchedule.Id == trigger.Schedule.Id)
            {
                StopContent(false);
            }

            bool isLookingForSchedules = true;
            do
            {
                // An empty stack ends the search in the else branch below.
                Schedule latest = InterruptedSchedulesStack.Count == 0 ? null : InterruptedSchedulesStack.Pop();

                if (latest != null)
                {
                    // Interrupted schedules are resumed last-in, first-out. Their latest stop
                    // trigger is looked up in ScheduleTriggers, not in the queue; a schedule with
                    // none, such as an all-day daily one, is resumed.
                    ScheduleTrigger stopTrigger = ScheduleTriggers.Where(x => x.TokenEvent == TokenEvent.Stop && x.Schedule.Id == latest.Id).OrderByDescending(x => x.TriggerTime).FirstOrDefault();

                    // Checking if we run one of the interrupted schedules
                    if (stopTrigger != null && stopTrigger.TriggerTime < DateTime.Now)
                    {
                        // start and stop time was missed, cleanning up triggers of this time
                        ScheduleTriggers.RemoveAll(x => x == stopTrigger);
                        // A schedule whose stop time has already passed gets its next occurrence
                        // queued, and the loop moves on to the next stacked schedule.
                        SetNextScheduleTriggers(stopTrigger.Schedule);

                        // looking for next interrupted schedule
                    }
                    else
                    {
                        // Items that do not convert for this screen are dropped; with none left,
                        // the method returns and the current schedule stays marked as stopped.
                        var appListToPlay = latest.Playlist.PlaylistItems.Select(a => a.Nativize(screen)).Where(a => a != null).OrderBy(a => a.PositionInPlaylist).ToList();
                        if (appListToPlay.Count == 0)
                        {
                            return;
                        }
                        // starting unfinished playlist of schedule that stopped by this one trigger from queue
                        Start(
                            appListToPlay,
                            startOption: StartContentOption.Playlist,
                            mode: ScreenContentMode.Schedule);

                        // Set after Start, which does not clear these fields.
                        currentPlaylist = latest.Playlist;
                        currentSchedule = latest;
                        currentSchedule.ScheduleStatus = ScheduleState.Started;

                        // The resumed schedule stays current; the reset below is skipped.
                        return;
                    }
                }
                else
                {
                    // If schedule wasnt interrupted get earliest schedule in queue
                    isLookingForSchedules = false;
                }
            } while (isLookingForSchedules);

            // With an empty queue, the newly constructed trigger is used, so currentSchedule takes
            // whatever Schedule such a trigger holds.
            ScheduleTrigger firstTriggerInQueue = new ScheduleTrigger();
            if (ScheduleTriggersQueue != null && ScheduleTriggersQueue.Any())
            {
                firstTriggerInQueue = ScheduleTriggersQueue.Peek();
            }
            // When no interrupted schedule was resumed, currentSchedule ends up as the schedule of
            // the earliest queued trigger.
            currentSchedule = firstTriggerInQueue?.Schedule;
        }

        /// <summary>
        /// The factory chooses the IScheduler for this schedule's kind. A null pair means the
        /// schedule has no future occurrence and it is deleted from the repository. Each non-null
        /// trigger goes into the full list and is appended to the queue without re-sorting.
        /// </summary>
        private void SetNextScheduleTriggers(Schedule item)
        {
            IScheduler SchedulerInterface = ScheduleFactory.ScheduleFactory.Create(item);
            Tuple<ScheduleTrigger, ScheduleTrigger> triggers = SchedulerInterface.CreateNextTriggers(item);

            if (triggers == null)
            {
                // Expired schedule
                _unitOfWork.SchedulesRepository.Remove(item);
            }
            else
            {
                if (triggers.Item1 != null)
                {
                    ScheduleTriggers.Add(triggers.Item1);
                    ScheduleTriggersQueue.Enqueue(triggers.Item1);
                }
                if (triggers.Item2 != null)
                {
                    ScheduleTriggers.Add(triggers.Item2);
                    ScheduleTriggersQueue.Enqueue(triggers.Item2);
                }
            }
        }

        /// <summary>
        /// Saves a new schedule and rebuilds the triggers.
        /// </summary>
        public void CreateSchedule(Schedule schedule)
        {
            // Creating uses the repository's Update; a full resync follows, rebuilding every
            // trigger.
            _unitOfWork.SchedulesRepository.Update(schedule);
            SynchSchedulesWithLocalData();
        }

        /// <summary>
        /// Saves a changed schedule and rebuilds the triggers.
        /// </summary>
        public void UpdateSchedule(Schedule schedule)
        {
            // The full resync rebuilds every trigger, including those of unchanged schedules.
            _unitOfWork.SchedulesRepository.Update(schedule);
            SynchSchedulesWithLocalData();
        }

        /// <summary>
        /// Removes a schedule, rebuilds the triggers and forgets it if it is the current one.
        /// </summary>
        public void TurnOffSchedule(Schedule schedule)
        {
            // Running content is left as it is; only the reference to the removed schedule is
            // dropped.
            _unitOfWork.SchedulesRepository.Remove(schedule);
            SynchSchedulesWithLocalData();
            if (currentSchedule?.Id == schedule.Id)
            {
                currentSchedule = null;
            }
        }

        /// <summary>
        /// Saves a schedule again and rebuilds the triggers.
        /// </summary>
        public void TurnOnSchedule(Schedule schedule)
        {
            // Saves the schedule and rebuilds every trigger from the repository.
            _unitOfWork.SchedulesRepository.Update(schedule);
            SynchSchedulesWithLocalData();
        }
        #endregion

        #endregion

        #region Typical methods

        /// <summary>
        /// Current schedule type. Ensures that there are no two playlists running at the same time.
        /// </summary>
        public ScreenContentMode ContentMode
        {
            get
            {
                return _contentMode;
            }
            set
            {
                // Setting the same mode again does nothing, so content keeps running.
                if (value == _contentMode)
                {
                    return;
                }

                // ResetValuesAfterStop sets the mode to None through this setter only after
                // clearing IsContentRunning, so Stop is not entered again from there.
                if (IsContentRunning)
                {
                    log.Info("SchedulerType changed - Stopping scheduler.");
                    Stop();
                }

                _contentMode = value;
            }
        }

        /// <summary>
        /// Starts the currently stored in playListApplications in RotationThreadRef
        /// </summary>
        /// <returns>
        /// Returns true if the method is succesfull opposite false.
        /// </returns>
        public bool Start(List<ApplicationInfo> apps, StartContentOption startOption, ScreenContentMode mode, bool startOpt = false)
        {
            log.Info("Start triggered on " + screen.Name + ".");


            // Refuses while content runs or the old thread is still alive, so two playback threads
            // never share the fields.
            if (IsContentRunning || threadRef != null && threadRef.IsAlive || screen == null)
            {
                log.Error($"Start truncated on {screen.Name}. IsContentRunning = {IsContentRunning}");
                return false;
            }

            IsAutomatic = screen.AutomaticMode;
            // No content is running here, so the setter only stores the mode.
            ContentMode = mode;

            // we keep the app only if it is the same than the unique app on the list
            if (app != null && kill_app_on_start)
            {
                // A process left over from the previous run is closed when Stop asked for it.
                // Browser paths get a close request, and the launcher gets 1100 ms to exit;
                // failures are ignored.
                try
                {
                    if (app.FullPath.ToLower().Contains("chrome"))
                    {
                        app.proc?.CloseMainWindow();
                    }
                    else
                        TerminateProcess(app.proc.Handle, 0);

                    if (app.IsChromeLauncher())
                    {
                        Thread.Sleep(1100);
                    }
                }
                catch
                {
                }
                app = null;
            }

            if (apps != null && apps.Count != 0)
            {
                // Rebuilding may leave Applications empty in non-automatic mode when none of the
                // apps is running, and that case aborts the start below.
                update_scheduler_apps(apps);
                //in Not automatic mode playlist mast to have at least one app!
                if (!IsAutomatic && Applications.Count == 0)
                {
                    TrayIconService.Instance.ShowNotification(TrayIconNotificationConstants.Error, TrayIconNotificationConstants.NotAutomaticSchedulerMustHaveAtLeastOneRunningApp, 3, System.Windows.Forms.ToolTipIcon.Error);
                    ServerInteractionProvider.ReportErrorAsync(ReportErrorMessages.NotAutomaticSchedulerMustHaveAtLeastOneRunningApp, screen, null, ErrorType.ClientError);
                    return false;
                }
            }
            // A fresh token for every run, because the previous one was cancelled by Stop.
            cancellationTokenSource = new CancellationTokenSource();
            cancellationToken = cancellationTokenSource.Token;
            switch (startOption)
            {
                case StartContentOption.Playlist:
                    threadRef = new Thread(() => StartPlayingPlaylist());
                    break;
                case StartContentOption.SingleApp:
                    threadRef = new Thread(() => StartPlayingSingleApplication(startOpt));
                    break;
            }
            // Set before the thread starts, so its loop conditions are already true on the first
            // check.
            IsContentRunning = true;
            threadRef.Start();

            // In Playlist mode the caller blocks, polling every millisecond, until the new thread
            // has picked its first app.
            if (mode == ScreenContentMode.Playlist)
            {
                while (firstapp == null && app == null)
                {
                    Thread.Sleep(1);
                }
            }

            log.Info("Start ended on " + screen.Name + ".");
            return true;
        }

        /// <summary>
        /// Terminates the currently running thread reference.
        /// </summary>
        public void Stop()
        {

            // Order matters: the loops are told to end through IsContentRunning and the token,
            // then given 3000 ms to finish before the thread is aborted. Only then is the current
            // app terminated and kill_app_on_start decided. A separate thread kills the process,
            // and all references are cleared. The finally block resets the remaining state even
            // after an exception.
            try
            {
                if (currentSchedule != null)
                {
                    currentSchedule.ScheduleStatus = ScheduleState.Stopped;
                }

                _isThreadInStopMethod = true;
                log.Info("Stop triggered on " + screen.Name + ".");
                screen.IsPending = true;

                ScreenManager.ScreenManager.LockChromeOperations = false;
                IsContentRunning = false;
                cancellationTokenSource.Cancel();
                // A missing thread counts as already stopped.
                bool stopped = threadRef?.Join(3000) ?? true;
                if (!stopped) threadRef?.Abort();
                threadRef = null;

                ApplicationInfo firstApp = app ?? firstapp;

                if (firstApp != null)
                {
                    try
                    {
                        TerminateApp(ref firstApp, false, true);
                    }
                    catch (Exception ex)
                    {
                        log.Error("Killing ap on scheduler close: " + ex.Message);
                    }
                }

                // Example: in Schedule mode any remaining app sets this; in Playlist mode it is
                // set only when every entry has the same ID as that app, which is also true for an
                // empty list.
                kill_app_on_start = firstApp != null && (ContentMode == ScreenContentMode.Schedule || Applications.All(k => k.ID == firstApp.ID));

                if (firstApp != null && !firstApp.IsChromeLauncher() && !firstApp.IsEdge())
                {
                    // A copy holding only PID and Hwnd is handed to the kill thread, so it does
                    // not depend on the app fields cleared below.
                    var applicationToBeStoppedInfo = new ApplicationInfo
                    {
                        PID = firstApp.PID,
                        Hwnd = firstApp.Hwnd
                    };

                    Thread t = new Thread(() => ScreenManager.ScreenManager.KillProcess(applicationToBeStoppedInfo));
                    t.Start();
                }

                firstapp = null;
                app = null;

                currentSchedule = null;
                currentPlaylist = null;
                currentPdfPlaylist = null;

                GC.Collect(); // Just to be sure free the memory and debug when memmory was cleaned(generation 0).

                log.Info("Scheduler at screen " + (screen != null && screen.ScreenID != null ? screen.ScreenID : "NO SCREEN") + $" ended - Memory cleaned [{DateTime.Now}]");

            }
            catch (Exception e)
            {
                log.Error(e);
            }
            finally
            {
                // Runs even when teardown threw, so IsContentRunning, the mode and the pending
                // flag never stay set.
                ResetValuesAfterStop();
            }

        }

        private void ResetValuesAfterStop()
        {
            // IsContentRunning is cleared before ContentMode goes back to None, so the mode setter
            // does not call Stop again.
            IsContentRunning = false;
            lastAppStartedSnapshot = null;
            currentAppId = null;
            screen.IsPending = false;
            ContentMode = ScreenContentMode.None;
            log.Info($"Stop ended on {screen.Name}.");
            _isThreadInStopMethod = false;
        }

        /// <summary>
        /// Updates the stored objects in the playlist. Takes into account that the current running app is still running unless terminated even if its modified
        /// </summary>
        public void UpdateAppSettings(ApplicationInfo updatedApp)
        {
            // Copies new settings onto the Applications entry with the same ID. The running
            // process is not touched, the new Title goes into SchedulerTitle, and an ID that is
            // not in the list changes nothing.
            ApplicationInfo oldReferenceApp = Applications.FirstOrDefault(ap => ap.ID == updatedApp.ID);

            if (oldReferenceApp != null)
            {
                oldReferenceApp.TimeDuration = updatedApp.TimeDuration;
                oldReferenceApp.UseExactFolderDuration = updatedApp.UseExactFolderDuration;
                oldReferenceApp.HideIconInTaskbar = updatedApp.HideIconInTaskbar;
                oldReferenceApp.Parameters = updatedApp.Parameters;
                oldReferenceApp.FullPath = updatedApp.FullPath;
                oldReferenceApp.SchedulerTitle = updatedApp.Title;
                oldReferenceApp.WindowStateMaximized = updatedApp.WindowStateMaximized;
                oldReferenceApp.SkipIfNoInternet = updatedApp.SkipIfNoInternet;
                oldReferenceApp.IncognitoMode = updatedApp.IncognitoMode;
                oldReferenceApp.IsMuted = updatedApp.IsMuted;
                oldReferenceApp.IsContentStretched = updatedApp.IsContentStretched;
                oldReferenceApp.RssConfigs = updatedApp.RssConfigs;
                oldReferenceApp.BordersSettings = updatedApp.BordersSettings;
            }
        }
        /// <summary>
        /// Updates the stored objects in the playlist. Takes into account that the current running app is modified too.
        /// </summary>
        public void UpdateApplication(ApplicationInfo updatedApp, bool changeLauncher)
        {
            // Copies new settings onto the current app in place. When the launcher changes, the
            // process reference is cleared, the new path is stored, and the old process is killed
            // on a separate thread.
            if (app != null)
            {
                app.Title = updatedApp.Title;

                app.BordersSettings = updatedApp.BordersSettings;
                app.IncognitoMode = updatedApp.IncognitoMode;
                app.IsContentStretched = updatedApp.IsContentStretched;
                app.IsMuted = updatedApp.IsMuted;
                app.LayoutSplitViewType = updatedApp.LayoutSplitViewType;
                app.Order = updatedApp.Order;
                app.Parameters = updatedApp.Parameters;
                app.PlaylistItemLinks = updatedApp.PlaylistItemLinks;
                app.PositionInPlaylist = updatedApp.PositionInPlaylist;
                app.RssConfigs = updatedApp.RssConfigs;
                app.SkipIfNoInternet = updatedApp.SkipIfNoInternet;
                app.TimeDuration = updatedApp.TimeDuration;
                app.UseExactFolderDuration = updatedApp.UseExactFolderDuration;
                app.Theme = updatedApp.Theme;
                if (changeLauncher)
                {
                    app.proc = null;
                    app.FullPath = updatedApp.FullPath;
                    Thread t = new Thread(() => ScreenManager.ScreenManager.KillProcess(app));
                    t.Start();
                }
            }
        }

        /// <summary>
        /// Starts the scheduler with a new playlist stopping the playlist running in thread.
        /// </summary>
        public void StartContent(Playlist playlist, bool startOption = false)
        {
            // Waits for a Stop running on another thread to finish before checking the mode.
            while (_isThreadInStopMethod)
            {
                Thread.Sleep(DesktopConstants.StartContentFreezingTime);
            }

            if (ContentMode != ScreenContentMode.None)
            {
                // Forced stop also covers Playlist and SingleApp runs whose thread has already
                // ended.
                StopContent(true);
            }

            // Schedule mode is not covered by the forced stop, so a stopped run still in Schedule
            // mode reaches this throw.
            if (ContentMode != ScreenContentMode.None)
            {
                throw new ContentRuntimeInterruptionExceptiion(ExceptionMessagesDesktopConstants.CanNotStartRequestWhileOtherPlaylistRunning);
            }
            // Stored before the empty check, so the playlist stays current even when nothing
            // starts.
            currentPlaylist = playlist;

            // Items that do not convert for this screen come back null and are dropped; the rest
            // are ordered by PositionInPlaylist.
            List<ApplicationInfo> apps = playlist.PlaylistItems.Select(a => a.Nativize(screen))
                                                               .Where(a => a != null)
                                                               .OrderBy(x => x.PositionInPlaylist)
                                                               .ToList();
            if (apps.Count == 0)
            {
                return;
            }

            // One app runs the single-app thread; two or more run the playlist thread. Start's
            // false result is not passed back.
            StartContentOption startContentOption = apps.Count == 1 ? StartContentOption.SingleApp : StartContentOption.Playlist;
            ScreenContentMode screenContentMode = apps.Count == 1 ? ScreenContentMode.SingleApp : ScreenContentMode.Playlist;

            Start(apps, startContentOption, screenContentMode, startOption);
        }

        /// <summary>
        /// Resets current playlist to a target playlist stopping the running playlist.
        /// </summary>
        public void RefreshContent(Playlist target)
        {
            // Only single-app content can be refreshed; otherwise a warning is shown and nothing
            // changes.
            if (ContentMode != ScreenContentMode.SingleApp)
            {
                TrayIconService.Instance.ShowNotification(TrayIconNotificationConstants.Warning, TrayIconNotificationConstants.RefreshOnclyCanOnPlaylistWithSingleApp, 3, System.Windows.Forms.ToolTipIcon.Warning);
                return;
            }
            Playlist prImg = currentPlaylist;
            // Stop clears currentPlaylist, so the previous value is put back before StartContent
            // runs.
            StopContent();
            currentPlaylist = prImg;
            StartContent(target);
        }

        /// <summary>
        /// Stops the scheduler
        /// </summary>
        public void StopContent(bool forceStop = false)
        {
            // Also stops a Playlist or SingleApp run whose thread has ended when forceStop is set.
            if (IsContentRunning || (forceStop && (ContentMode == ScreenContentMode.Playlist || ContentMode == ScreenContentMode.SingleApp)))
            {
                Stop();
            }
        }

        /// <summary>
        /// Will kill the current process and execute the next one inmidiately.
        /// </summary>
        public void MoveNext()
        {
            // An ID no longer in the list gives index -1 and the call does nothing; the last index
            // wraps to 0.
            if (currentAppId != null)
            {
                int currentAppIndex = Applications.IndexOf(Applications.FirstOrDefault(x => x.ID == currentAppId));
                if (currentAppIndex < 0) return;
                currentAppIndex = currentAppIndex == Applications.Count - 1 ? 0 : currentAppIndex + 1;
                setAppByIndex(currentAppIndex);
            }
        }

        /// <summary>
        /// Will kill the current process and execute the previous one inmidiately.
        /// </summary>
        public void MovePrevious()
        {
            if (currentAppId != null)
            {
                int currentAppIndex = Applications.IndexOf(Applications.FirstOrDefault(x => x.ID == currentAppId));
                if (currentAppIndex < 0) return;
                // Index 0 wraps to the last entry.
                currentAppIndex = currentAppIndex == 0 ? Applications.Count - 1 : currentAppIndex - 1;
                setAppByIndex(currentAppIndex);
            }
        }

        /// <summary>
        /// Switches by making GetNextApp do it. The app just before the target becomes current and
        /// its slot is backdated by its full duration, so the next poll moves on to the target.
        /// Example: MoveNext at index 2 of 5 gives 3, so index 2 is re-marked as current and
        /// expired, and GetNextApp then picks 3.
        /// </summary>
        private void setAppByIndex(int index)
        {
            int targetAppIndex = index == 0 ? Applications.Count - 1 : index - 1;
            ApplicationInfo appInfo = Applications[targetAppIndex];
            currentAppId = appInfo.ID;
            // Backdating by exactly TimeDuration makes elapsed equal the duration, and the next
            // poll after that sees it as longer.
            lastAppStartedSnapshot = DateTime.Now - appInfo.TimeDuration;

            // we need to indicate the hot folder to grab the next file of the queue.
            if (appInfo.UseExactFolderDuration)
            {
                // Hot-folder apps switch on the file marker instead of time, so "FolderEnded" is
                // written for CheckIfMclHotFolderEnded to find.
                var fileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), DesktopConstants.BravavanFolderName, DesktopConstants.ChromeLauncherFilesFolderName, screen.ScreenID);
                File.WriteAllText(fileName, "FolderEnded");
            }
        }

        /// <summary>
        /// Adds an application in the running playlist.
        /// </summary>
        public void AddApp(ApplicationInfo myapp)
        {
            // Appended at the end with no duplicate check; GetNextApp reaches it in rotation
            // order.
            Applications.Add(myapp);
        }

        /// <summary>
        /// Removes an application by Id from the running playlist. If the current app is taking place it won't be removed until a next one is set.
        /// </summary>
        public void RemoveApp(int appID)
        {
            // The current app stays in the list until GetNextApp moves past it, and only then is
            // it removed.
            if (currentAppId == appID)
            { //wait until it get out of the queue fo PlayListApplications
                procrastinatedDeleting.Add(appID);
                TrayIconService.Instance.ShowNotification(TrayIconNotificationConstants.Warning, TrayIconNotificationConstants.AttemptDeleteAppOnScreen, 3, System.Windows.Forms.ToolTipIcon.Warning);
                ServerInteractionProvider.ReportErrorAsync(ReportErrorMessages.AttemptDeleteAppOnScreen, screen, null, ErrorType.ClientError);
            }
            else
            {
                Applications.RemoveAll(x => x.ID == appID);
            }
            // An empty list stops playback at once.
            if (Applications.Count == 0)
            {
                log.Info("Last scheduler app removed. Stopping scheduler.");
                Stop();
            }
        }

        /// <summary>
        /// Updates the items by old items over , match by Id property.
        /// </summary>
        public void UpdateItems(List<PlaylistItem> playlistItems)
        {
            // Matching entries are replaced by the objects Nativize returns, then the list is
            // reordered by PositionInPlaylist.
            foreach (PlaylistItem item in playlistItems)
            {
                for (int i = 0; i < Applications.Count; i++)
                {
                    if (Applications[i].ID == item.Id)
                    {
                        Applications[i] = item.Nativize(screen);
                    }
                }
            }
            Applications = Applications.OrderBy(x => x.PositionInPlaylist).ToList();
        }

        /// <summary>
        /// Removes an application by proc ID from the running playlist. If the current app is taking place it won't be removed until a next one is set.
        /// </summary>
        public void RemoveProc(int pID)
        {
            // Entries without a process or without an ID are ignored.
            ApplicationInfo target = Applications.FirstOrDefault(a => a.proc != null && a.proc.Id == pID);
            if (target == null || target.ID == null) return;
            RemoveApp((int)target.ID);
        }

        /// <summary>
        /// Synchronizes the updated items from server by news logic. 
        /// The old ones will be update if their appID is part of the news item.
        /// The applications that don't have a match with the new ones will be removed in case they aren't the current running app.
        /// </summary>
        public void UpdateMcl()
        {
            // Syncs the files of the assigned playlist's items first. The target is the list entry
            // matching the screen's current app, or else the first playlist item converted for
            // this screen. Its settings are copied onto the running app without changing the
            // launcher, and the launcher file is rewritten so the running launcher picks up the
            // new settings.
            SynchService.SynchFiles(screen.AssignedPlaylist?.PlaylistItems?.ToList());
            ApplicationInfo target = Applications.FirstOrDefault(a => a.ID == screen.ContentManager.CurrentApp.ID) ??
                                     screen.AssignedPlaylist.PlaylistItems.FirstOrDefault().Nativize(screen);
            currentPlaylist = screen.AssignedPlaylist;
            UpdateApplication(target, false);

            screen.ContentManager.WriteUrlForNextZenlelinChromeLauncherApplication(target);
        }
        #endregion
    }
}
