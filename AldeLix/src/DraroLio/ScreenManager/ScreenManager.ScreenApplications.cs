/*
 * Builds and keeps the per-screen application lists and the screen info list for the attached
 * monitors. FillApplications walks _screenInfoList and, for each screen not yet in
 * _screenAppDataList, adds an entry made from an empty ApplicationInfo, the apps stored for that
 * screen in the repository, and the running processes in _processesData that carry that screen's
 * ID. Helpers map a Windows screen index to a position in _screenInfoList and look up screens by
 * ID or unique ID. UpdateScreenInfo is an event handler that rebuilds the screens from
 * Windows.Forms and registry monitor data, drops changed monitors, registers new ones and syncs
 * with the server. Background image forms are moved onto their screen by its pixel bounds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using log4net;
using AldeLix.Forms;
using AldeLix.Helpers;
using AldeLix.DraroLio.HttpManagement;
using AldeLix.DraroLio.Data_management;
using AldeLix.DraroLio.Info_classes;
using AldeLix.DraroLio.Util;
using AldeLix.Services.Singletones;
using Zenlelin.Common.Domain.Models.MonitorModels;
using Zenlelin.Domain.Core.Constants;
using Zenlelin.Domain.Core.Constants.Desktop;
using Zenlelin.Domain.Core.Entities;
using Monitor = Zenlelin.Domain.Core.Entities.Monitor;
using Newtonsoft.Json;
using System.Management;
using AldeLix.Walls.Models;
using DisplayDevInformation;

namespace AldeLix.DraroLio.ScreenManager
{
    public static partial class ScreenManager
    {
        #region Private Methods

        private static void FillApplications()
        {
            // The list is replaced on every call, so all earlier per-screen data is dropped before
            // the loop rebuilds it.
            _screenAppDataList = new List<ScreenAppData>();

            //We need to get the all applications of the screen befor we process DETECT command

            foreach (var screen in _screenInfoList)
            {
                // The splash progress bar moves on once per screen; Invoke runs the update on the
                // splash form's own UI thread.
                if (Splash != null && !IsSplashFinished)
                {
                    Splash.Tag = "Loading Screens ";

                    Splash.Invoke(new Action(() =>
                    {
                        Splash.AdvancePG(Splash.Tag.ToString());
                    }));
                }

                if (screen.ScreenID != null)
                {
                    // Since the list was just emptied, this is non-null only when an earlier pass
                    // of this loop already added the same ScreenID, so a screen listed twice gets
                    // one entry.
                    if (GetApplicationsData(screen.ScreenID, ignore_groups: true) == null)
                    {
                        AddScreenApplications(screen.ScreenID);

                    }
                }
            }
        }

        /// <summary>
        /// Merges the processes tagged with screenID into appInfoList: entries that match a process
        /// by PID, or by path and title, take its window handle, and processes that match no entry
        /// become new entries.
        /// </summary>
        private static void AddScreenAppRunning(ref List<ApplicationInfo> appInfoList, string screenID) 
        {
            /// <summary>
            /// Checking if duplicate pid
            /// </summary>
            bool isDuplicatePid = false;

            if (_processesData != null && appInfoList != null)
            {
                //Looping Processes
                foreach (ProcessInfo pInfo in _processesData)
                {
                    if (pInfo.ScreenID == screenID)
                    {
                        // Reset for each process, so the flag only tells whether the current
                        // process matched an entry.
                        isDuplicatePid = false;

                        //Loop through apps
                        foreach (ApplicationInfo appInfo in appInfoList)
                        {
                            var isRelevantAppByTitle = false;

                            if (appInfo.ID != null)
                            {
                                // Only entries with an ID can match this way; they match when the
                                // process name or full path equals the entry's FullPath and the
                                // window titles are equal.
                                isRelevantAppByTitle = ((pInfo.PName == appInfo.FullPath) || (pInfo.FullPath == appInfo.FullPath)) && pInfo.PTitle == appInfo.Title;
                            }

                            // One process can match several entries, and each of them gets the
                            // handle.
                            if (appInfo.PID == pInfo.PID || isRelevantAppByTitle)
                            {
                                isDuplicatePid = true;
                                
                                // PID and title are only filled in when the entry has no PID yet;
                                // an entry matched by title that already holds another PID keeps
                                // it, but its Hwnd is still overwritten below.
                                if(appInfo.PID == null)
                                {
                                    appInfo.PID = pInfo.PID;
                                    appInfo.Title = pInfo.PTitle;
                                }
                                
                                    appInfo.Hwnd = pInfo.WindowHandle;

                            }
                        }

                        if (!isDuplicatePid)
                        {
                            Process process = null;

                            try
                            {
                                // GetProcessById throws when the process has exited; the return
                                // then leaves the whole method, so later processes are not
                                // examined and the closing log line is not written.
                                process = Process.GetProcessById(pInfo.PID);
                            }
                            catch
                            {
                                return;
                            }

                            try
                            {
                                //Fill Obj
                                ApplicationInfo appInfoico = new ApplicationInfo
                                {
                                    FullPath = GetMainModuleFilepath(process.Id), 
                                    ScreenID = pInfo.ScreenID,
                                    PID = pInfo.PID,
                                    PName = process.ProcessName,
                                    Title = process.MainWindowTitle,
                                    HideIconInTaskbar = false,
                                    TimeDuration = new TimeSpan(0, 0, 0, 60),
                                    WindowStateMaximized = true,
                                    Hwnd = pInfo.WindowHandle

                                };

                                // Chrome launcher entries are passed to MclHelper, which receives
                                // the entry by ref together with the screen ID.
                                if (appInfoico.IsChromeLauncher())
                                {
                                    MclHelper.FixChromeLauncherProcess(ref appInfoico, pInfo.ScreenID);
                                }

                                // Inserting at Count - 1 keeps the current last element at the
                                // end; with 3 entries, the new one goes to index 2 and the old
                                // last moves to index 3.
                                if (appInfoList.Count == 0)
                                    appInfoList.Add(appInfoico);
                                else
                                    appInfoList.Insert(appInfoList.Count - 1, appInfoico);
                            }
                            catch (System.ComponentModel.Win32Exception ex)
                            {
                                // A Win32Exception while building the entry is logged and that
                                // process is skipped; the loop goes on.
                                _log.Error("AddScreenAppRunning error. Trying to access " + process.ProcessName + ". Exception: " + ex.Message + ".");
                            }
                        }

                    }
                }
            }
            // isDuplicatePid here holds only the result for the last process that was checked.
            _log.Info($"Inside AddScreenAppRunning - processesData count: {_processesData?.Count}, isDuplicatePid: {isDuplicatePid}, appInfoList count: {appInfoList?.Count}");

        }

        /// <summary>
        /// Asks WMI's Win32_Process class for the executable path of one process ID and returns
        /// null when the query finds no such process.
        /// </summary>
        private static string GetMainModuleFilepath(int processId)
        {
            string wmiQueryString = "SELECT ProcessId, ExecutablePath FROM Win32_Process WHERE ProcessId = " + processId;
            using (var searcher = new ManagementObjectSearcher(wmiQueryString))
            using (var results = searcher.Get())
            {
                ManagementObject mo = results.Cast<ManagementObject>().FirstOrDefault();
                if (mo != null)
                {
                    return (string)mo["ExecutablePath"];
                }
            }
            return null;
        }

        /// <summary>
        /// The order matters: stored apps are loaded before running processes are merged, so a
        /// process can attach to its stored entry instead of being added as a new one.
        /// </summary>
        private static void AddScreenApplications(string screenID)
        {
            //Fetch ScreenInfo
            ScreenInfo1 screenInfo = GetScreenInfoByScreenID(screenID);

            ScreenAppData screenAppData = new ScreenAppData(screenInfo);
            // This seed entry has no ID and no PID, so no process can match it in
            // AddScreenAppRunning.
            screenAppData.ApplicationsData.Add(new ApplicationInfo());

            //Get Store Apps 
            _unitOfWork.ApplicationsRepository.GetApplicationsByScreenID(ref screenAppData.ApplicationsData, screenAppData.ScreenInfo.ScreenID);

            //Get Running Apps
            AddScreenAppRunning(ref screenAppData.ApplicationsData, screenAppData.ScreenInfo.ScreenID);

            _screenAppDataList.Add(screenAppData);
        }

        /// <summary>
        /// Linear search by ScreenID; returns the first match, or null when the list is not built
        /// yet or holds no such screen.
        /// </summary>
        private static ScreenAppData GetScreenAppData(string screenID)
        {
            if (_screenAppDataList != null)
            {
                foreach (ScreenAppData sappData in _screenAppDataList)
                {
                    if (sappData.ScreenInfo.ScreenID == screenID)
                    {
                        return sappData;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the stored list itself rather than a copy, so callers that change it change the
        /// screen's data.
        /// </summary>
        private static List<ApplicationInfo> GetApplicationsData(string screenID, bool ignore_groups = true)
        {
            if (_screenAppDataList != null)
            {
                foreach (ScreenAppData sAppData in _screenAppDataList)
                {
                    if (sAppData.ScreenInfo.ScreenID == screenID)
                    {
                        return sAppData.ApplicationsData;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first entry whose ScreenUniqueID equals the given ID, or null when none
        /// does.
        /// </summary>
        private static ScreenInfo1 GetScreenInfo(List<ScreenInfo1> dbScreensDataList, string screenUniqueId)
        {
            foreach (ScreenInfo1 screenInfo in dbScreensDataList)
            {
                if (screenInfo.ScreenUniqueID.Equals(screenUniqueId))
                {
                    return screenInfo;
                }
            }

            return null;
        }

        /// <summary>
        /// FindRelevantIndexInScreenInfoList gives -1 when no screen has this Windows index, and
        /// ElementAt then throws ArgumentOutOfRangeException.
        /// </summary>
        private static ScreenInfo1 GetScreenInfo(int windowsIndex)
        {
            int screenIndex = FindRelevantIndexInScreenInfoList(windowsIndex);
            return _screenInfoList.ElementAt(screenIndex);
        }

        private static ScreenInfo1 GetScreenInfoByScreenInfoIndex(int screenIndex)
        {
            return _screenInfoList.ElementAt(screenIndex);
        }

        /// <summary>
        /// Saves the background path first, closes any form already showing, and creates a new one
        /// only when DisplayBackgroundImage is set.
        /// </summary>
        private static void SetBackgroundScreen(ref ScreenInfo1 screenInfo)
        {
            _unitOfWork.ScreensRepository.UpdateScreenBackgoundImagePath(screenInfo);

            if (screenInfo.BckgImageFrm != null)
            {
                screenInfo.BckgImageFrm.Close();
                screenInfo.BckgImageFrm = null;
            }

            if (screenInfo.DisplayBackgroundImage)
            {
                screenInfo.BckgImageFrm = new BackgroundImageForm();
                // Reading Handle forces the form's window to be created so it can be positioned
                // before it is shown.
                var handle = screenInfo.BckgImageFrm.Handle; 

                try
                {
                    var image = Image.FromFile(screenInfo.BackgroundImage);
                    screenInfo.BckgImageFrm.BackgroundImage = image;
                    SendWindowToScreen(screenInfo.ScreenID, handle);
                    try
                    {

                    screenInfo.BckgImageFrm.Show();

                    }
                    catch (Exception e)
                    {
                        _log.Error(e);
                    }
                }
                catch(Exception e)
                {
                    // Only the monitor-change error is thrown on; other failures, such as a
                    // missing or unreadable image file, are swallowed and leave the new form
                    // created but not shown.
                    if (e.Message == ExceptionMessagesDesktopConstants.PluggedMonitorsHasChanged)
                    {
                        throw new Exception(ExceptionMessagesDesktopConstants.PluggedMonitorsHasChanged);
                    }
                    //do nothing
                }


            }
        }

        /// <summary>
        /// Resolves the screen's index in Screen.AllScreens and throws when the screen is no longer
        /// attached.
        /// </summary>
        private static void SendWindowToScreen(string screenID, IntPtr handle)
        {
            var indexOfSearchedScreen = GetAllScreensIndexByScreenId(screenID);

            if (indexOfSearchedScreen < 0)
            {
                string msg = "Plugged monitors has changed";
                throw new Exception(msg);
            }

            Screen currntScreen = Screen.AllScreens[indexOfSearchedScreen];

            // With SWP_NOZORDER the HWND_TOP argument has no effect; the window is only moved and
            // sized to the monitor's full bounds and shown.
            Win32ApiHelper.SetWindowPos(handle, (int)WindowZPosition.HWND_TOP, currntScreen.Bounds.X, currntScreen.Bounds.Y, currntScreen.Bounds.Width, currntScreen.Bounds.Height, (int)(SetWindowPosFlags.SWP_NOZORDER | SetWindowPosFlags.SWP_SHOWWINDOW));
            Win32ApiHelper.ShowWindowAsync(handle, (int)ShowWindowCommands.ShowMaximized);
        }

        /// <summary>
        /// Returns -1 when no screen has this Windows index, since IndexOf of null finds nothing.
        /// </summary>
        private static int FindRelevantIndexInScreenInfoList(int windowsIndex)
        {
            var screenInfoItem = _screenInfoList.FirstOrDefault(s => s.WindowsScreenIndex == windowsIndex);
            return _screenInfoList.IndexOf(screenInfoItem);
        }

        private static void FillScreensInfoList()
        {
            // These deferred queries keep a reference to the old list, so replacing the field
            // below does not empty them when SetUpScreenInfoList reads them.
            var splashScreensInfos = _screenInfoList?.Where(s => s.SplashIsOpen) ?? new List<ScreenInfo1>();
            var simplifiedSplashScreensInfos = _screenInfoList?.Where(s => s.SimplifiedSplashIsOpen) ?? new List<ScreenInfo1>();

            var allScreensFromDb = _unitOfWork.ScreensRepository.GetAllScreensFromDB();
            _screenInfoList = new List<ScreenInfo1>();

            var monitorsOfCommunication = SynchService.Instance.SynchronizedScreens;

            SetUpScreenInfoList(_myRegisteredScreens, allScreensFromDb, monitorsOfCommunication, splashScreensInfos, simplifiedSplashScreensInfos);

            // The screens are stored before sorting, and the list is then ordered by IndexByUID
            // for later index-based lookups.
            _unitOfWork.ScreensRepository.InsertAllScreensAtOnce(ref _screenInfoList);
            _screenInfoList = _screenInfoList.OrderBy(s => s.IndexByUID).ToList();
        }

        /// <summary>
        /// Removing changed or disconnected monitors comes before registering new screens, and the
        /// server sync runs only after registration is done.
        /// </summary>
        private static async void UpdateScreenInfo(object sender, EventArgs e)
        {
            _log.Info("UpdateScreenInfo has been triggered");
            var actualScreenInfoList = GetActualScreens();
            
            _log.Info("Some info about screens in actualScreenInfoList:");

            actualScreenInfoList
                .ForEach(scr => _log.InfoFormat("Screen Id is {0}. Screen Index is {1}. Screen name is '{2}'. Screen X = {3}. Screen Y = {4}.",
                    scr.ScreenID, scr.WindowsScreenIndex, scr.Name, scr.ScreenBounds.X, scr.ScreenBounds.Y));

            RemoveChangedOrDisconnectedMonitors(actualScreenInfoList);

            await RegisterNewScreensAsync(actualScreenInfoList);

            _log.Info("Some info about screens in _screenInfoList:");

            _screenInfoList
                .ForEach(scr => _log.InfoFormat("Screen Id is {0}. Screen Index is {1}. Screen name is '{2}'. Screen X = {3}. Screen Y = {4}.",
                    scr.ScreenID, scr.WindowsScreenIndex, scr.Name, scr.ScreenBounds.X, scr.ScreenBounds.Y));

            SynchService.SynchWithServer();
        }

        /// <summary>
        /// none other then Windows.Forms library is available to get the actual screens that are in currently use.
        /// thus the screens that are present at registry are being taken from there and the difference is excluded
        /// </summary>
        /// <returns>list of actually working screens</returns>
        private static List<ScreenInfo1> GetActualScreens()
        {
            // Sorting by device name lines the Windows display list up with the registry list,
            // which is sorted the same way.
            var windowsDisplays = Screen.AllScreens.OrderBy(monitor => monitor.DeviceName).ToList();

            var displayInformation = new DisplayDevInformation.DisplayDevInformation();
            
            var monitorInfosFromRegistry = displayInformation.AllMonitors.OrderBy(monitor => monitor.Device_Name).ToList();

            var duplicateDeviceDescriptions = new List<string>();

            // The registry can hold more monitors than Windows reports; duplicates are removed
            // first, and inactive displays are filtered out only if the counts still differ.
            if (monitorInfosFromRegistry.Count > windowsDisplays.Count)
            {
                duplicateDeviceDescriptions = RemoveDuplicatedMonitors(ref monitorInfosFromRegistry);
            }

            if (monitorInfosFromRegistry.Count > windowsDisplays.Count)
            {
                RemoveNotActiveDisplays(ref monitorInfosFromRegistry, windowsDisplays);
            }

            // The counter goes up inside Select, so the sorted displays get indexes 0, 1, 2 and so
            // on; ToList runs the query once, so each index is given once.
            var windowsScreenIndex = 0;
            var screensInfo = IdentifyScreens.GetScreensIps();

            var actualScreenInfoItemsList = windowsDisplays.Select(display =>
                new ScreenInfo1(
                    display.DeviceName,
                    // Windows.Forms API can't bring the Bit Per Pixel at public signature, so we use the primary display one's information
                    Screen.PrimaryScreen.BitsPerPixel,
                    display.DeviceName == Screen.PrimaryScreen.DeviceName,
                    display.Bounds,
                    display.WorkingArea,
                    windowsScreenIndex++,
                    screensInfo)).ToList();

            var actualScreens = actualScreenInfoItemsList.Select(i => new AddActualMonitorsInput
            {
                MonitorUniqueKey = i.ScreenUniqueID,
                BoundX = i.ScreenBounds.X.ToString(),
                BoundY = i.ScreenBounds.Y.ToString()
            });

            // The returned task is not awaited, so the screens are returned without waiting for
            // the server request to finish.
            HttpManager.AddActualMonitorsRequest(actualScreens).ConfigureAwait(false);

            //after removing duplicated monitors we need to assign device description to those mointors that are active
            SetDuplicatedScreenDeviceId(duplicateDeviceDescriptions, actualScreenInfoItemsList);

            return actualScreenInfoItemsList;
        }

        /// <summary>
        /// Keeps registry monitors whose Device_Name starts with an active display's name plus a
        /// backslash, so a display named \\.\DISPLAY1 keeps \\.\DISPLAY1\Monitor0 but not
        /// \\.\DISPLAY10\Monitor0.
        /// </summary>
        private static void RemoveNotActiveDisplays(
            ref List<DisplayDevInformation.DisplayDevInformation.MONITOR_INFORMATION> monitorInfosFromRegistry,
            IEnumerable<Screen> windowsDisplays)
        {
            monitorInfosFromRegistry = monitorInfosFromRegistry
                .Where(monitor =>
                    windowsDisplays.Any(display =>
                        monitor.Device_Name.StartsWith(
                            display.DeviceName + "\\"
                        )
                    )
               )
                .ToList();
        }
        #endregion
    }
}
