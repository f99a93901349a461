/*
 * Keeps the static screen list in step with the monitors Windows reports and holds helpers for
 * launching and watching external processes and for window and taskbar handling. Registry monitor
 * entries are grouped by display name, and the names that occur more than once get the other
 * entry's device id stored on the fresh screens. Old screens are then compared with the fresh
 * ones: any that changed are unscheduled and dropped, and unknown screens are registered from
 * server sync data and the local database, capped by the licensed count.
 * SetDuplicatedScreenDeviceId must run on the fresh screens before the comparison, because the
 * comparison also checks DuplicatedScreenDeviceId. The shared state is _screenInfoList,
 * _myRegisteredScreens, _unitOfWork and two lock objects.
 */
namespace AldeLix.DraroLio.ScreenManager
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Forms;

    using DisplayDevInformation;

    using log4net;

    using Zenlelin.Common.Extensions;
    using Zenlelin.Common.Registry;
    using Zenlelin.Domain.Core.Constants.Desktop;
    using Zenlelin.Domain.Core.Enumerations;
    using Zenlelin.Domain.Core.ViewModels.PlaylistViewModels.PlaylistItemViewModels.PlaylistItemLinkViewModel;

    using AldeLix.Helpers;
    using AldeLix.DraroLio.Data_management;
    using AldeLix.DraroLio.Info_classes;
    using AldeLix.DraroLio.Util;
    using AldeLix.Services.Singletones;
    using AldeLix.Services.Singletones.SettingsService;

    public static partial class ScreenManager
    {
        #region New multiscreen code

        private static List<string> RemoveDuplicatedMonitors(ref List<DisplayDevInformation.MONITOR_INFORMATION> monitorInfosFromRegistry)
        {
            // Groups entries by display name and sorts each group by Device_ID, so the first entry
            // of a group is the one with the lowest device id.
            var duplicatedMonitors = monitorInfosFromRegistry
                .GroupBy(monitor => GetDisplayName(monitor.Device_Name))
                .Select(monitors => monitors.OrderBy(monitor => monitor.Device_ID))
                .ToList();

            var duplicatedDisplayNames = new List<string>();
            // Only groups with more than one entry are recorded, and each group adds its name
            // once; for example, two entries named X give ["X"].
            duplicatedDisplayNames.AddRange(
                duplicatedMonitors.Where(monitors => monitors.Count() > 1)
                    .Select(monitors => GetDisplayName(monitors.First().Device_Name)));

            // Replaces the caller's list through the ref parameter with one entry per display
            // name: the lowest Device_ID. For example, ids B and A under name X leave only A.
            monitorInfosFromRegistry =
                duplicatedMonitors.Select(monitors => monitors.First()).ToList();

            return duplicatedDisplayNames;
        }

        private static void RemoveChangedOrDisconnectedMonitors(List<ScreenInfo1> actualScreens)
        {
            // Removals are collected first because removing from _screenInfoList inside its own
            // foreach would throw InvalidOperationException.
            var oldScreensToBeRemoved = new List<ScreenInfo1>();

            foreach (var oldScreen in _screenInfoList)
            {
                var shouldRemovOldScreen = IsMonitorChangedOrDisconnected(oldScreen, actualScreens);
                if (shouldRemovOldScreen)
                {
                    oldScreensToBeRemoved.Add(oldScreen);
                }
            }

            if (oldScreensToBeRemoved.Any())
            {
                foreach (var oldScreenToBeRemoved in oldScreensToBeRemoved)
                {
                    // The playlist scheduler is stopped before the screen leaves both lists, while
                    // the screen object can still be reached.
                    StopPlaylistAppsScheduler(oldScreenToBeRemoved);
                    _screenInfoList?.Remove(oldScreenToBeRemoved);
                    _myRegisteredScreens.Remove(oldScreenToBeRemoved);
                }
            }
        }


        private static void SetDuplicatedScreenDeviceId(
            List<string> duplicatedDisplayNames,
            IEnumerable<ScreenInfo1> actualScreens)
        {
            // With no duplicated display names there is nothing to set, and the registry is not
            // read.
            var existsDuplicatedScreens = duplicatedDisplayNames.Any();
            if (!existsDuplicatedScreens)
            {
                return;
            }

            var diUsingModel = new DisplayDevInformation();
            // Reads the monitor list from the registry again, with duplicates kept, so every entry
            // that shares a name can be seen.
            var monitorInfoFromRegistry = diUsingModel.AllMonitors;

            foreach (var actualScreen in actualScreens)
            {
                if (!duplicatedDisplayNames.Contains(actualScreen.WindowsName))
                {
                    continue;
                }

                var duplicatedMonitors = monitorInfoFromRegistry.Where(
                    monitor =>
                    GetDisplayName(monitor.Device_Name) == actualScreen.WindowsName).ToList();

                // Picks the first same-named monitor whose Device_ID is not the end of this
                // screen's ScreenUniqueID, which is the other device behind the shared name. First
                // throws if every match is a suffix of that id.
                var nonPrimaryMonitor = duplicatedMonitors.First(
                    monitor =>
                    !actualScreen.ScreenUniqueID.EndsWith(monitor.Device_ID));

                actualScreen.DuplicatedScreenDeviceId = nonPrimaryMonitor.Device_ID;
            }
        }

        private static bool IsMonitorChangedOrDisconnected(
            ScreenInfo1 oldScreen,
            IEnumerable<ScreenInfo1> actualScreens)
        {
            // Screens are matched only by ScreenUniqueID. A missing match, or any difference in
            // name, bounds, working area or duplicated device id, counts as a change, and the
            // screen is later registered again as new.
            var correspondingNewScreen = actualScreens.FirstOrDefault(
                actualScreen =>
                actualScreen.ScreenUniqueID == oldScreen.ScreenUniqueID);

            //Monitor hardware device id changed or monitor disconnected
            if (correspondingNewScreen == null)
            {
                return true;
            }

            //Windows display name changed
            if (correspondingNewScreen.WindowsName != oldScreen.WindowsName)
            {
                return true;
            }

            //Screen bounds changed
            if (correspondingNewScreen.ScreenBounds != oldScreen.ScreenBounds)
            {
                return true;
            }

            //Working area changed
            if (correspondingNewScreen.ScreenWorkingArea != oldScreen.ScreenWorkingArea)
            {
                return true;
            }

            //Duplicated monitor hardware device id changed                
            if (correspondingNewScreen.DuplicatedScreenDeviceId != oldScreen.DuplicatedScreenDeviceId)
            {
                return true;
            }

            return false;
        }

        private static async Task RegisterNewScreensAsync(IEnumerable<ScreenInfo1> actualScreens)
        {
            // Sync runs first so that SynchronizedScreens holds current server data for the merge
            // in SetUpScreenInfoList.
            SynchService.SynchWithServer();
            var synchData = SynchService.Instance.SynchronizedScreens;
            // The database copy and the screens with open splash windows are read before the list
            // changes, so a screen that comes back can get its stored settings and splash state
            // again.
            var dbScreensBackup = _unitOfWork.ScreensRepository.GetAllScreensFromDB();
            var splashOpenScreens = (_screenInfoList ?? new List<ScreenInfo1>()).Where(s => s.SplashIsOpen);
            var simplifiedSplashOpenScreens = (_screenInfoList ?? new List<ScreenInfo1>()).Where(s => s.SimplifiedSplashIsOpen);

            var monitorTuple = LicenseRegistryManager.GetLicensedMonitorsCount();
            
            // A fresh screen is new only if both its WindowsName and its ScreenUniqueID differ
            // from those of every registered screen.
            var screensToBeAdded =
                actualScreens.Where(
                        oldScreen => _screenInfoList.All(
                            newScreen => newScreen.WindowsName != oldScreen.WindowsName
                                         && newScreen.ScreenUniqueID != oldScreen.ScreenUniqueID)).ToList();

            if (monitorTuple.HasValue)
            {
                // Free licence slots are the licensed count minus the registered screens. For
                // example, a licence for 3 with 2 registered leaves room for 1 screen.
                var allowedMonitorsCount = monitorTuple - _screenInfoList.Count();

                // Candidates are sorted and made unique by ScreenUniqueID, and then only the free
                // slots are taken, so the lowest ids win; a count of zero or less takes none.
                // Without a licence value there is no cap and no de-duplication.
                screensToBeAdded = screensToBeAdded
                    .OrderBy(x => x.ScreenUniqueID)
                    .DistinctBy(x => x.ScreenUniqueID)
                    .Take(allowedMonitorsCount ?? 0).ToList();
            }

            if (screensToBeAdded.Any())
            {
                _log.Info($"Screen to be added count is {screensToBeAdded.Count}");
                // Each new screen is filled in and added to _screenInfoList inside
                // SetUpScreenInfoList, and then it is also tracked in _myRegisteredScreens and
                // passed to SetupService.
                SetUpScreenInfoList(screensToBeAdded, dbScreensBackup, synchData, splashOpenScreens, simplifiedSplashOpenScreens);
                _myRegisteredScreens.AddRange(screensToBeAdded);
                await SetupService.AddNewMonitorsAsync(screensToBeAdded);
            }

            // The whole list is saved even when nothing was added, and it is passed by ref so the
            // repository can replace it.
            _unitOfWork.ScreensRepository.InsertAllScreensAtOnce(ref _screenInfoList);

            // Keeps the list sorted by IndexByUID after additions and the save.
            _screenInfoList = _screenInfoList?.OrderBy(s => s.IndexByUID).ToList();
        }

        private static void SetUpScreenInfoList(
            IEnumerable<ScreenInfo1> screenInfos,
            List<ScreenInfo1> dbScreensBackup,
            List<Zenlelin.Domain.Core.Entities.Monitor> synchData,
            IEnumerable<ScreenInfo1> splashOpenScreens,
            IEnumerable<ScreenInfo1> simplifiedSplashOpenScreens)
        {

            foreach (var screenToBeAdded in screenInfos)
            {
                // Settings are looked up by ScreenUniqueID in both the local database copy and the
                // server data; either lookup may find nothing.
                var screenFromClientBackup = dbScreensBackup.Find(savedScreen => savedScreen.ScreenUniqueID == screenToBeAdded.ScreenUniqueID);
                var screenSynchronizedWithServer = synchData?.Find(screen => screen.ScreenUniqueId == screenToBeAdded.ScreenUniqueID);

                SetScreenName(screenFromClientBackup, screenSynchronizedWithServer, screenToBeAdded);

                // Server values come first, then the local copy. StartOptions falls back to
                // Default, while AssignedPlaylist stays null when neither source has it.
                screenToBeAdded.StartOptions = screenSynchronizedWithServer?.StartOptions
                    ?? screenFromClientBackup?.StartOptions
                    ?? StartOptions.Default;
                screenToBeAdded.AssignedPlaylist = screenSynchronizedWithServer?.AssignedPlaylist 
                    ?? screenFromClientBackup?.AssignedPlaylist;

                // A known screen keeps its stored id and layout and gets back the splash window
                // and thread it had before it was removed, so no second splash opens.
                if (screenFromClientBackup != null)
                {
                    screenToBeAdded.ScreenID = screenFromClientBackup.ScreenID;
                    screenToBeAdded.BackgroundImage = screenFromClientBackup.BackgroundImage;
                    screenToBeAdded.ContainerLocation = screenFromClientBackup.ContainerLocation;
                    screenToBeAdded.PercentSizeContainerLayout = screenFromClientBackup.PercentSizeContainerLayout;
                    screenToBeAdded.DisplayBackgroundImage = screenFromClientBackup.DisplayBackgroundImage;
                    screenToBeAdded.TimePeriod = screenFromClientBackup.TimePeriod;
                    screenToBeAdded.AutomaticMode = screenFromClientBackup.AutomaticMode;

                    var splashScreenAlreadyOpen = splashOpenScreens.FirstOrDefault(s => s.ScreenUniqueID == screenToBeAdded.ScreenUniqueID);
                    var simplifiedSplashScreenAlreadyOpen = simplifiedSplashOpenScreens.FirstOrDefault(s => s.ScreenUniqueID == screenToBeAdded.ScreenUniqueID);

                    screenToBeAdded.SplashIsOpen = splashScreenAlreadyOpen != null;
                    screenToBeAdded.SimplifiedSplashIsOpen = simplifiedSplashScreenAlreadyOpen != null;
                    screenToBeAdded.Splash = splashScreenAlreadyOpen?.Splash;
                    screenToBeAdded.SplashThread = splashScreenAlreadyOpen?.SplashThread;
                }
                else
                {
                    // A screen not in the database gets a new id from GetScreenId, seeded with the
                    // server's MonitorHandler when the server knows it.
                    screenToBeAdded.ScreenID = GetScreenId(screenSynchronizedWithServer?.MonitorHandler);

                    _log.InfoFormat("New screen registred. ScreenId = {0}. ScreenUniqueID = {1}. WindowsScreenIndex = {2}. ScreenName = {3}."
                                                                                    , screenToBeAdded.ScreenID
                                                                                    , screenToBeAdded.ScreenUniqueID
                                                                                    , screenToBeAdded.WindowsScreenIndex
                                                                                    , screenToBeAdded.Name);
                }

                // The content manager is set up before the screen joins the shared list.
                screenToBeAdded.InitContentManager();
                _screenInfoList.Add(screenToBeAdded);
            }
        }

        /// <summary>
        /// Returns an id by precedence: the current user id when the config says so; otherwise a
        /// server handler that is present and differs from the user id; otherwise a new GUID. For
        /// example, with the option off and a handler equal to the user id, a GUID is returned.
        /// </summary>
        private static string GetScreenId(string monitorHandler)
        {
            if (SettingsService.Instance.Config.UseUserIdAsScreenId)
            {
                return CurrentUserHelper.GetCurrentUserId();
            }

            if (monitorHandler != null && monitorHandler != CurrentUserHelper.GetCurrentUserId())
            {
                return monitorHandler;
            }

            return Guid.NewGuid().ToString();
        }

        private static void SetScreenName(
            ScreenInfo1 screenFromClientBackup,
            Zenlelin.Domain.Core.Entities.Monitor screenSynchronizedWithServer,
            ScreenInfo1 screenToBeAdded)
        {
            var isRemoteDeskTopSession = Win32ApiHelper.GetSystemMetrics(4096);

            // When this flag is set, the name is always the Windows user name, even if a name is
            // already set.
            if (isRemoteDeskTopSession)
            {
                screenToBeAdded.Name = Environment.UserName;
            }
            else
            {
                // Otherwise an existing name is kept, and an empty one is filled from the server
                // title, then the local copy, then a default.
                if (string.IsNullOrEmpty(screenToBeAdded.Name))
                {
                    if (screenSynchronizedWithServer != null)
                    {
                        screenToBeAdded.Name = screenSynchronizedWithServer.MonitorTitle;
                    }
                    else if (screenFromClientBackup != null)
                    {
                        screenToBeAdded.Name = screenFromClientBackup.Name;
                    }
                    else
                    {
                        // The primary screen gets the configured location name or "Main", and
                        // other screens get "Untitled-" plus IndexByUID, for example "Untitled-2".
                        screenToBeAdded.Name = screenToBeAdded.IsPrimaryScreen ? SettingsService.Instance.Config.LocationName ?? "Main" : "Untitled-" + screenToBeAdded.IndexByUID;
                    }
                }
            }
        }
        #endregion

        private static void MclStartNewProcess(
            ApplicationInfo appInfo,
            List<string> validParameters,
            string safePath)
        {
            var itemLinks = GetItemLinksFromParams(appInfo, validParameters);


            // Bundles the links and playlist settings into one object, with the screen id prefixed
            // by DesktopConstants.FilePrefix, which MclHelper turns into JSON command-line
            // arguments.
            var parametersTuple = new
                {
                    itemLinks,
                    ScreenID = DesktopConstants.FilePrefix + appInfo.ScreenID,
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
            var arguments = MclHelper.FormJsonArguments(parametersTuple);
            // UseShellExecute is false, so safePath is started directly as an executable and not
            // opened through the shell.
            var startInfo = new ProcessStartInfo(safePath, arguments)
                {
                    UseShellExecute = false,
                };

            Process.Start(startInfo);


            // Blocks the calling thread for 100 ms after the start.
            System.Threading.Thread.Sleep(100);
        }

        private static List<ItemLinkViewModel> GetItemLinksFromParams(ApplicationInfo appInfo, List<string> validParameters)
        {
            // Links are paired with validParameters by position, so validParameters needs at least
            // as many entries as PlaylistItemLinks, or indexing throws.
            return appInfo.PlaylistItemLinks
                .Select(
                    (link, index) => new ItemLinkViewModel
                        {
                            Link =
                                validParameters[index].Trim('"').EndsWith("\\")
                                && !validParameters[index].Trim('"').EndsWith("\\\\")
                                    ? validParameters[index].Trim('"') + "\\"
                                    : validParameters[index].Trim('"'),
                            ZoomLevel = link.ZoomLevel,
                            PdfStartPage = link.PdfStartPage,
                            Duration = link.Duration,
                            RefreshInterval = link.RefreshInterval,
                            InnerItemLinks = link.InnerItemLinks,
                            InnerItemDuration = link.InnerItemDuration
                        })
                .ToList();
        }

        private static bool IsMclProcessInvalid(Process[] processes)
        {
            // Only exactly one process with a nonzero main window handle counts as valid. A null
            // or empty array, or several processes, count as invalid.
            return processes == null || processes.Length == 0 || processes.Length > 1
                   || processes.FirstOrDefault()?.MainWindowHandle == IntPtr.Zero;
        }

        private static void WaitForProcessExit(Process process)
        {
            // Polls every 100 ms with no timeout, so the caller blocks until the process has
            // exited.
            while (process.HasExited == false)
            {
                System.Threading.Thread.Sleep(100);
            }
        }

        private static void SendBackgoundToScreens()
        {
            foreach (var screenInfo in _screenInfoList)
            {
                var screenId = screenInfo.ScreenID;
                // WindowsScreenIndex must be a valid index into Screen.AllScreens, or this throws.
                var isPrimaryScreen = Screen.AllScreens[screenInfo.WindowsScreenIndex].Primary;
                if (screenId != null && !string.IsNullOrEmpty(screenInfo.BackgroundImage) && !isPrimaryScreen)
                {
                    // A local copy is needed because a foreach iteration variable cannot be passed
                    // by ref.
                    var tempScreenInfo = screenInfo;
                    SetBackgroundScreen(ref tempScreenInfo);
                }
            }
        }

        private static void SetPersistenceMode(IntPtr pMainWindow, bool setPersistenceMode)
        {
            _log.InfoFormat("___Start SetPersistenceMode___");
            _log.InfoFormat("pMainWindow: {0}, setPersistenceMode: {1}"
                                    , pMainWindow
                                    , setPersistenceMode);

            // The lock makes concurrent calls take turns, each waiting ScreenWatchIntervalMs
            // before it changes the window.
            lock (_lockingVar)
            {
                System.Threading.Thread.Sleep(ScreenWatchIntervalMs);
                _log.InfoFormat("Sleep(250)");
                if (setPersistenceMode)
                {
                    HideWindowFromTaskbar(pMainWindow, true);
                }
                else
                {
                    ShowWindowInTaskbar(pMainWindow);
                }
            }

            _log.InfoFormat("___Finish SetPersistenceMode___");
        }

        private static void ShowWindowInTaskbar(IntPtr pMainWindow)
        {
            _log.InfoFormat("Start ShowWindowInTaskbar, pMainWindow: {0}", pMainWindow);
            // Sets a window long value and calls ShowWindow twice with fixed constants, and then
            // restarts Explorer so the taskbar is redrawn.
            Win32ApiHelper.SetWindowLong(pMainWindow, -20, 8);
            Win32ApiHelper.ShowWindow(pMainWindow, 0);
            Win32ApiHelper.ShowWindow(pMainWindow, 5);
            RefreshWindowsExplorer();
            _log.InfoFormat("Finish ShowWindowInTaskbar");
        }

        private static void RefreshWindowsExplorer()
        {
            // The lock keeps two refreshes from killing and starting Explorer at the same time.
            lock (_lockExplorerRefresh)
            {
                _log.InfoFormat("Start refreshWindowsExplorer");
                var explorerProcess = Process.GetProcessesByName(@"explorer");

                // Only the first explorer process found is killed.
                if (explorerProcess.Length != 0) explorerProcess[0].Kill();


                System.Threading.Thread.Sleep(2000);
                explorerProcess = Process.GetProcessesByName(@"explorer");
                // After a 2-second wait, Explorer is started only if no explorer process is
                // running, so one that already restarted on its own is not doubled.
                if (explorerProcess.Length == 0) Process.Start(@"explorer");
                _log.InfoFormat("Finish refreshWindowsExplorer");
            }
        }

        private static int GetPrimaryScreenIndex()
        {
            var primaryScreenIndex = 0;
            // Scans Screen.AllScreens for the primary flag. For example, three screens with the
            // primary at index 1 give 1; if no screen is primary, the result equals the array
            // length.
            for (; primaryScreenIndex < Screen.AllScreens.Length; primaryScreenIndex++)
            {
                if (Screen.AllScreens[primaryScreenIndex].Primary)
                {
                    break;
                }
            }

            return primaryScreenIndex;
        }
    }
}
