/*
 * Describes one physical display as the agent sees it and drives what runs on it. An instance is
 * built from a Windows Forms Screen, from raw display values, or from a database id; the id is
 * turned into a screen unique id and then into a position in Screen.AllScreens by matching device
 * names. After InitContentManager has run, the scheduler methods forward to the ContentManager,
 * and most act only while content is running. The identification splash lives on its own thread:
 * ShowSplashNameId starts it, UpdateNameOnSplash and UpdateSplash marshal changes onto it with
 * Invoke, and KillSplashNameId disposes it and waits for the thread. Fields marked JsonIgnore hold
 * runtime objects and are left out of Json.NET serialization.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DisplayDevInformation;
using log4net;
using Zenlelin.Domain.Core.Constants.Desktop;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.Enumerations;
using AldeLix.Forms;
using AldeLix.Helpers.MonitorInfo;
using AldeLix.DraroLio.Content_manager;
using AldeLix.DraroLio.Data_management;
using AldeLix.DraroLio.ScreenManager;
using AldeLix.DraroLio.Util;
using AldeLix.Services.Singletones;
using AldeLix.Walls.Models;
using Newtonsoft.Json;
 

namespace AldeLix.DraroLio.Info_classes
{
    public class ScreenInfo1
    {
        /// <summary>
        /// One logger shared by all instances, named after the declaring type.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [JsonIgnore]
        public BackgroundImageForm BckgImageFrm;
        [JsonIgnore]
        public SplashNameId Splash { get; set; }
        public bool SplashIsOpen { get; set; }
        public bool SimplifiedSplashIsOpen { get; set; }
        [JsonIgnore]
        public Thread SplashThread { get; set; }

        /// <summary>
        /// Backing field for ContainerLocation. The constructors set it to (-999999, -999999) until
        /// a real location is assigned.
        /// </summary>
        private Point containerLocation;

        [JsonIgnore]
        public SnapshotManager SnapshotManager;
        [JsonIgnore]
        public ContentManager ContentManager;

        [JsonIgnore]
        public Playlist CurrentPlaylist
        {
            get => ContentManager?.Playlist;
            set
            {
                // The setter only reconfigures the playlist the ContentManager already holds. A
                // playlist with a different Id, or no ContentManager at all, ends in the
                // access-violation ArgumentException.
                if (ContentManager?.Playlist?.Id == value.Id)
                {
                    ContentManager.SetAndConfigurePlaylist(value);
                }
                else
                {
                    throw new ArgumentException(ExceptionMessagesDesktopConstants.PlaylistAccessViolation);
                }
            }
        }


        /// <summary>
        /// One-based position of this screen. If no monitor info has been gathered, it returns the
        /// stored WindowsScreenOneIndex. A primary screen at index 0 gives 1. Otherwise it gives
        /// the 1-based position in Screen.AllScreens of the screen whose DeviceName equals
        /// WindowsName. For example, a WindowsName found second in the list gives 2.
        /// </summary>
        public int IndexByUID
        {
            get
            {
                int windowsScreenOneIndex;

                if (!ScreenManager.ScreenManager.MonitorsInfo.Any())
                { 
                    windowsScreenOneIndex = WindowsScreenOneIndex;
                }
                else if (WindowsScreenIndex == 0 && IsPrimaryScreen)
                {
                    windowsScreenOneIndex = 1;
                }
                else
                {
                    try
                    {
                        var screensList = Screen.AllScreens.ToList();
                        var correctScreen = screensList.FirstOrDefault(s => s.DeviceName == WindowsName);

                        if (correctScreen == null)
                        {
                            // Raised on purpose so that the catch below logs the known monitor
                            // names and falls back to WindowsScreenOneIndex.
                            throw new Exception(string.Format(ExceptionMessagesDesktopConstants.MonitorNameIsNotPresentInMonitorsInfo, this.WindowsName));
                        }

                        var index = Screen.AllScreens.ToList().IndexOf(correctScreen) + 1;
                        windowsScreenOneIndex = index;
                    }
                    catch (Exception ex)
                    {
                        // Null device names are written as "(null)" so the joined listing still
                        // shows how many monitors were known.
                        string monitorsInfoStr = string.Join(",", ScreenManager.ScreenManager.MonitorsInfo.Select(m => m.Device_Name == null ? "(null)" : m.Device_Name));
                        log.Warn("Exception at IndexByUID. Exception message: " + ex.Message + ". MonitorsInfo listing: " + monitorsInfoStr + ". Returning this.WindowsScreenOneIndex.");
                        windowsScreenOneIndex = WindowsScreenOneIndex;
                    }
                }

                return windowsScreenOneIndex;
            }
        }

        ///<summary>
        ///Gets or sets ScreenID
        ///</summary>
        public string ScreenID { get; set; }
        ///<summary>
        ///Gets or sets Name
        ///</summary>
        public string Name { get; set; }
        ///<summary>
        ///Gets or sets Resolution
        ///</summary>
        public int Resolution { get; set; }
        ///<summary>
        ///Gets or sets WindowsScreenIndex
        ///</summary>
        public int WindowsScreenIndex { get; set; }
        /// <summary>
        /// Serialized with the other screen data.
        /// </summary>
        public string DuplicatedScreenDeviceId { get; set; }
        public bool IsPrimaryScreen { get; set; }
        public int RefreshRateInMiliSeconds { get; set; }

        /// <summary>
        /// String form of IsPrimaryScreen for serialization. "True" and "False" are matched
        /// exactly. Any other text goes through Convert.ToBoolean, which accepts other casings such
        /// as "true" and throws FormatException for anything else.
        /// </summary>
        public string IsPrimaryScreenSerialize
        {
            get => this.IsPrimaryScreen ? "True" : "False";
            set
            {
                if (value.Equals("True"))
                    this.IsPrimaryScreen = true;
                else if (value.Equals("False"))
                    this.IsPrimaryScreen = false;
                else
                    this.IsPrimaryScreen = Convert.ToBoolean(value);
            }
        }

        ///<summary>
        ///Gets or sets WindowsName
        ///</summary>
        public string WindowsName { get; set; }
        ///<summary>
        ///Gets or sets ScreenBounds
        ///</summary>
        public Rectangle ScreenBounds { get; set; }
        ///<summary>
        ///Gets or sets ScreenWorkingArea
        ///</summary>
        public Rectangle ScreenWorkingArea { get; set; }
        ///<summary>
        ///Gets or sets ScaledBounds
        ///</summary>
        public Rectangle ScaledBounds { get; set; }
        public string ScreenUniqueID { get; set; }
        public string ScreenClientIp { get; set; }

        /// <summary>
        /// True while the screen's identification splash is open, so that a refresh of the screen
        /// list carries the open splash over to the new entry.
        /// </summary>
        [JsonIgnore]
        public bool IsSynchronized => SplashIsOpen;

        /// <summary>
        /// The screen starts its assigned playlist when the agent starts.
        /// </summary>
        [JsonIgnore]
        public bool IsPlaylist => StartOptions == StartOptions.Playlist && AssignedPlaylist != null;

        /// <summary>
        /// Read-only alias of Name, left out of serialization.
        /// </summary>
        [JsonIgnore]
        public string ScreenName => Name;

        /// <summary>
        /// The id the server knows the screen by, its monitor handler.
        /// </summary>
        public string GetScreenId()
        {
            return ScreenID;
        }
        ///<summary>
        ///Gets or sets BackgroundImage
        ///</summary>
        public string BackgroundImage { get; set; }
        ///<summary>
        ///Gets or sets DisplayBackgroundImage
        ///</summary>
        public bool DisplayBackgroundImage { get; set; }
        /// <summary>
        /// One-based screen position. The constructors set it to WindowsScreenIndex + 1, and
        /// IndexByUID falls back to it when it cannot work the position out from the current
        /// screens.
        /// </summary>
        public int WindowsScreenOneIndex { get; set; }
        ///<summary>
        ///Gets or sets TimePeriod
        ///</summary>
        public double TimePeriod { get; set; }
        ///<summary>
        ///Gets or sets AutomaticMode
        ///</summary>
        public bool AutomaticMode { get; set; }
        ///<summary>
        ///Gets or sets ScalingFactor
        ///</summary>
        public float ScalingFactor { get; set; }
        ///<summary>
        ///Gets or sets AssignedPlaylist
        ///</summary>
        public Playlist AssignedPlaylist { get; set; }
        ///<summary>
        ///Gets or sets StartOptions
        ///</summary>
        public StartOptions StartOptions { get; set; }
        ///<summary>
        ///Gets or sets ContainerLocation
        ///</summary>
        public Point ContainerLocation
        {
            get => this.containerLocation;
            set
            {
                // Copies the coordinates into the backing field one by one; the getter returns
                // that stored copy.
                this.containerLocation.X = value.X;
                this.containerLocation.Y = value.Y;
            }
        }

        ///<summary>
        ///Gets or sets PercentSizeContainerLayout
        ///</summary>
        public int PercentSizeContainerLayout { get; set; }

        /// <summary>
        /// Each instance opens its own UnitOfWork. The id constructor uses it to look up the screen
        /// unique id.
        /// </summary>
        [JsonIgnore]
        private readonly UnitOfWork unitOfWork = new UnitOfWork();

        public bool IsPending { get; set; }
        public bool ShowImageInSnapshot { get; set; } = true;

        [JsonIgnore]
        public int ImageResolutionWidth { get; set; } = DesktopConstants.DefaultImageResolutionWidth;
        [JsonIgnore]
        public int ImageResolutionHeight { get; set; } = DesktopConstants.DefaultImageResolutionHeight;



        /// <summary>
        /// Top-left corner of this screen's bounds in Screen.AllScreens. An index that is out of
        /// range, such as the -1 left by a failed device-name match, throws
        /// IndexOutOfRangeException.
        /// </summary>
        private Point SplashNameIDLocation()
        {
            int x = Screen.AllScreens[this.WindowsScreenIndex].Bounds.Location.X;
            int y = Screen.AllScreens[this.WindowsScreenIndex].Bounds.Location.Y;
            return new Point(x, y);
        }

        /// <summary>
        /// The SnapshotManager is created once per instance and reused. Every call, including the
        /// first, adds one to InstancesCount.
        /// </summary>
        public void InitSnapshotManager()
        {
            if (this.SnapshotManager == null)
                this.SnapshotManager = new SnapshotManager(this);
            this.SnapshotManager.InstancesCount++;
        }

        /// <summary>
        /// Each call replaces the existing ContentManager with a new one bound to this screen. The
        /// scheduler methods below dereference it, so this must run before them.
        /// </summary>
        public void InitContentManager()
        {
            this.ContentManager = new ContentManager(this);
        }



        public bool IsSchedulerRunning()
        {
            return this.ContentManager.IsContentRunning;
        }

        public void AddAppToCurrentRuntime(ApplicationInfo appInfo)
        {
            // While no content is running the app is not added, and nothing signals that the call
            // was ignored. The same rule holds for removing and updating apps below.
            if (this.ContentManager.IsContentRunning)
                this.ContentManager.AddApp(appInfo);
        }

        public void RemoveAppFromCurrentRuntime(int appID)
        {
            if (this.ContentManager.IsContentRunning)
                this.ContentManager.RemoveApp(appID);
        }

        public void UpdateAppsInCurrentRuntime(List<PlaylistItem> playlistItems)
        {
            if (this.ContentManager.IsContentRunning)
                this.ContentManager.UpdateItems(playlistItems);
        }

        /// <summary>
        /// IsCalendar is written only when content is running: it becomes true in Schedule mode.
        /// When nothing runs, the caller's value is left as it was and the method returns false.
        /// </summary>
        public bool IsSchedulerRunning(ref bool IsCalendar)
        {
            if (IsSchedulerRunning())
            {
                IsCalendar = this.ContentManager.ContentMode == ScreenContentMode.Schedule;
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Unlike IsSchedulerRunning, this tolerates a missing ContentManager and reports null when
        /// there is no countdown.
        /// </summary>
        public TimeSpan? GetSchedulerCountDown()
        {
            if (this.ContentManager == null || !this.ContentManager.IsContentRunning)
                return null;

            return this.ContentManager.TimeLeft;
        }

        /// <summary>
        /// Reads the apps from the database by ScreenID rather than from the running content, so it
        /// reflects saved data even when nothing is playing.
        /// </summary>
        public bool IsSchedulerContainApps()
        {
            var appLst = ScreenManager.ScreenManager.getAppListFromDBByScreenID(this.ScreenID);
            return appLst.Count != 0;
        }

        public void UpdateAppSetting(ApplicationInfo app)
        {
            this.ContentManager.UpdateAppSettings(app);
        }

        public void UpdateNameOnSplash(string name)
        {
            // Does nothing unless SplashIsOpen is set. The null-conditional Invoke also skips the
            // update when no splash form exists yet.
            if (SplashIsOpen)
            {
                Splash?.Invoke((MethodInvoker)(() =>
                {
                    Splash.UpdateName(name);
                }));
            }
        }

        /// <summary>
        /// Sets both flags before the thread starts, so callers see the splash as open at once. The
        /// thread builds a new splash only when none exists or the old one was disposed. It then
        /// shows it modally, so the thread runs that form's message loop until KillSplashNameId
        /// disposes it. If WindowsScreenIndex is not below the screen count, the thread ends
        /// without showing anything.
        /// </summary>
        public void ShowSplashNameId(bool showScreenNameOnly)
        {
            this.SplashIsOpen = true;
            this.SimplifiedSplashIsOpen = showScreenNameOnly;
            this.SplashThread = new Thread(delegate ()
            {
                if (Screen.AllScreens.Length > this.WindowsScreenIndex)
                {
                    if (Splash == null || Splash.IsDisposed)
                    {
                        Splash = new SplashNameId(this.Name, this.IndexByUID.ToString(), this.ScreenBounds, this.ScreenClientIp, showScreenNameOnly);
                    }
                    Splash.WindowState = FormWindowState.Normal;
                    Splash.TopLevel = true;
                    Splash.TopMost = true;
                    Splash.Opacity = 0.8;
                    // The Shown handler brings the splash to the foreground once the window
                    // exists.
                    Splash.Shown += this.SplashOnShow;
                    Splash.ShowDialog();
                }
            });
            this.SplashThread.Start();
        }

        /// <summary>
        /// Changes the splash content in place on its own thread. Invoke waits for that change to
        /// finish before SimplifiedSplashIsOpen is updated. If there is no live splash, nothing
        /// changes, including the flag.
        /// </summary>
        public void UpdateSplash(bool showScreenNameOnly)
        {
            if (Screen.AllScreens.Length > this.WindowsScreenIndex)
            {
                if (Splash != null && !Splash.IsDisposed)
                {
                    Splash.Invoke((Action)(() =>
                    {
                        Splash.SetSplash(this.Name, this.IndexByUID.ToString(), this.ScreenClientIp, showScreenNameOnly, true);
                    }));

                    SimplifiedSplashIsOpen = showScreenNameOnly;
                }
            }
        }

        private void SplashOnShow(object sender, EventArgs e)
        {
            // A zero handle means there is no window to bring forward, so this throws instead.
            if (Splash.Handle == IntPtr.Zero)
            {
                throw new ArgumentException();
            }
            Win32ApiHelper.SetForegroundWindow((int)Splash.Handle);
            Win32ApiHelper.SetForegroundWindow((int)Splash.Handle);
        }

        /// <summary>
        /// Returns true and clears both flags when the splash thread is not running or when
        /// disposal succeeds. After a successful disposal it joins the thread, which returns once
        /// ShowDialog ends. If disposal fails after all retries, the flags stay set and it returns
        /// false. Any other exception is logged and returns false without touching the flags.
        /// </summary>
        public bool KillSplashNameId()
        {
            bool isKilled = true;
            try
            {
                if (SplashThread != null && SplashThread.IsAlive)
                {
                    if (killSplashNameId())
                    {
                        SplashThread.Join();
                    }
                    else
                    {
                        isKilled = false;
                    }
                }
                SplashIsOpen = !isKilled;
                SimplifiedSplashIsOpen = !isKilled;
                return isKilled;
            }
            catch (Exception ex)
            {

                log.Error(DesktopConstants.ErrorMessage + " Error appeared while killing splash. Details: " + ex);
                return false;
            }

        }


        /// <summary>
        /// Disposes the splash on its own thread. On failure it waits 200 ms and tries again,
        /// counting attempts from 0 up to 10: 11 tries in all, with up to 2 seconds of sleeping,
        /// before it gives up and returns false.
        /// </summary>
        bool killSplashNameId(int attempt = 0)
        {
            bool isKilled;
            try
            {
                Splash.Invoke((Action)(() =>
                {
                    Splash.Dispose();
                }));
                isKilled = true;
            }
            catch (Exception ex)
            {
                log.Error(DesktopConstants.ErrorMessage + " " + string.Format("{0} {1} ", "Error appeared while killing splash. Details: ", ex) + string.Format("attempt {0}", attempt));

                if (attempt < 10)
                {
                    Thread.Sleep(200);
                    isKilled = killSplashNameId(attempt = attempt + 1);
                }
                else
                {
                    isKilled = false;
                }
            }
            return isKilled;
        }

        #region GetAllScreenIndex
        /// <summary>
        /// Gets ScreenObj.WindowsScreenIndex by ScreenID - DISPLAY DEVICES API
        /// </summary>
        /// <param name="screenID">ScreenID</param>
        /// <returns>Windows screen index</returns>
        public static int GetAllScreenIndex(string screenID)
        {
            // Builds a throwaway instance with the id constructor, which reads the unique id from
            // the database and resolves it to an index. The result is -1 when no current screen
            // matches.
            return new ScreenInfo1(screenID).WindowsScreenIndex;
        }
        /// <summary>
        /// Stores the index in Screen.AllScreens of the first screen whose trimmed DeviceName
        /// matches deviceName, or -1 if none does or the name is empty. Take a stored
        /// "\\.\DISPLAY1\monitor0": screen "\\.\DISPLAY1" matches through the first test, because
        /// the stored name contains it and has a backslash at position 12. For a stored
        /// "\\.\DISPLAY11\monitor0", position 12 is '1', so DISPLAY1 fails. Its 13-character prefix
        /// "\\.\DISPLAY11" then equals screen DISPLAY11 through the second test.
        /// </summary>
        private void setAllScreensIndexByDeviceName(string deviceName)
        {
            if (!string.IsNullOrEmpty(deviceName))
            {
                for (int i = 0; i < Screen.AllScreens.Length; i++)
                {
                    // Screen.DeviceName returns value - \\.\DISPLAY1
                    // but our db can stores \\.\DISPLAY1\monitor0 or \\.\DISPLAY1

                    // handle different displays
                    int trimPos = 0;
                    // The device name is cut at the first space or NUL, so that padding is not
                    // compared.
                    while (trimPos < Screen.AllScreens[i].DeviceName.Length && Screen.AllScreens[i].DeviceName[trimPos] != (char)32 && Screen.AllScreens[i].DeviceName[trimPos] != (char)0)
                        trimPos++;
                    string scrDeviceName = Screen.AllScreens[i].DeviceName.Substring(0, trimPos);

                    // 13 = length of \\.\DISPLAY1\monitor0,
                    // trimPos =  length of \\.\DISPLAY11 but must be at least 13 +...
                    int withAdditionalSymbols = 13;
                    if (trimPos > withAdditionalSymbols)
                    {
                        withAdditionalSymbols = trimPos;
                    }
                    string screenFromDB = deviceName.Length > withAdditionalSymbols ? deviceName.Substring(0, withAdditionalSymbols) : deviceName;
                    // проверяем либо то что подстрока которую мы берем показывает на существующий монитор, через substring
                    // либо же что в нашей базе сохранено значение, которое старше чем 12 символов
                    // потому что стандартный врамя для windows screen это - "\\\\.\\DISPLAY1"
                    if ((deviceName.Contains(scrDeviceName) && deviceName.Length > 12 && deviceName[12] == '\\') || (screenFromDB == scrDeviceName))
                    {
                        this.WindowsScreenIndex = i;
                        return;
                    }
                }

            }

            // Reached both for an empty name and when no screen matched, so the Fatal log covers
            // both cases.
            this.WindowsScreenIndex = -1;
            log.FatalFormat("setAllScreensIndexByDeviceName({0}) = {1}", deviceName, this.WindowsScreenIndex);
        }

        private void SetAllScreensIndexByScreenUniqueId()
        {
            // The unique id is turned into a device name before matching against
            // Screen.AllScreens.
            var deviceName = IdentifyScreens.GetScreenNameByUniqueId(ScreenUniqueID);
            this.setAllScreensIndexByDeviceName(deviceName);
        }
        #endregion
        #region public

        public void RemoveProcFromScheduler(int procID)
        {
            // Removes the process only while content is running.
            if (this.ContentManager.IsContentRunning)
                this.ContentManager.RemoveProc(procID);
        }
        #endregion



        public ScreenInfo1()
        {

        }



        public ScreenInfo1(string id)
        {
            // Only ScreenUniqueID and WindowsScreenIndex are set here, from the database. ScreenID
            // and the other properties keep their defaults.
            ScreenUniqueID = unitOfWork.ScreensRepository.GetScreenUniqueIDByID(id);
            SetAllScreensIndexByScreenUniqueId();
        }

        /// <summary>
        /// Builds an unsaved screen from a live Screen; ScreenID and Name stay null. The device
        /// name is cut at the first space or NUL. For example, a trimmed name of "\\.\DISPLAY2" at
        /// index 1 gives WindowsScreenOneIndex 2. Layout size and container location get the
        /// -999999 marker, and scaling comes from the bounds width and the trimmed name.
        /// </summary>
        public ScreenInfo1(Screen scr, int windowsScreenIndex)
        {
            ScreenID = null;
            Name = null;
            Resolution = scr.BitsPerPixel;
            IsPrimaryScreen = scr.Primary;

            int trimPos = 0;
            while (trimPos < scr.DeviceName.Length && scr.DeviceName[trimPos] != (char)32 && scr.DeviceName[trimPos] != (char)0)
                trimPos++;
            string systemName = scr.DeviceName.Substring(0, trimPos);

            log.InfoFormat("System name of screen: {0}", systemName);
            WindowsName = systemName;
            ScreenBounds = scr.Bounds;
            ScreenWorkingArea = scr.WorkingArea;
            ScreenUniqueID = IdentifyScreens.GetUniqueIdByScreenName(systemName);
            WindowsScreenIndex = windowsScreenIndex;
            BackgroundImage = null;
            BckgImageFrm = null;
            PercentSizeContainerLayout = -999999;
            ContainerLocation = new Point(-999999, -999999);
            DisplayBackgroundImage = false;
            WindowsScreenOneIndex = this.WindowsScreenIndex + 1;
            TimePeriod = 0;
            AutomaticMode = true;
            this.StartOptions = StartOptions.Default;
            ScalingFactor = MonitorInfoHelper.GetScalingFactor(ScreenBounds.Width, WindowsName);
            ScaledBounds = MonitorInfoHelper.GetBounds(WindowsName);
        }


        public ScreenInfo1(string screenName, int bitsPerPixel, bool isPrimary, Rectangle bounds, Rectangle workingArea, int windowsScreenIndex,
            List<IdentityScreenModel> identityScreenModels)
        {
            //New screen doesn't have ScreenID (in DB) yet, it is assigned at db insert
            ScreenID = null;
            Name = null;
            Resolution = bitsPerPixel;
            IsPrimaryScreen = isPrimary;

            // Cut at the first NUL of the padding; a space belongs to the name ("Display 1" under Mono).
            int trimPos = 0;
            while (trimPos < screenName.Length && screenName[trimPos] != (char)0)
                trimPos++;
            string systemName = screenName.Substring(0, trimPos);

            log.InfoFormat("System name of screen: {0}", systemName);
            WindowsName = systemName;
            ScreenBounds = bounds;
            ScreenWorkingArea = workingArea;
            ScreenUniqueID = IdentifyScreens.GetUniqueIdByScreenName(systemName);
            // The client IP comes from the identity model whose DisplayName equals the untrimmed
            // screenName. When there is no match, the local IP address is used instead.
            ScreenClientIp = identityScreenModels.FirstOrDefault(s => s.DisplayName == screenName)?.ClientIp
                             ?? SetupService.GetLocalIPAddress(false);
             
            WindowsScreenIndex = windowsScreenIndex;
            BackgroundImage = null;
            BckgImageFrm = null;
            PercentSizeContainerLayout = -999999;
            ContainerLocation = new Point(-999999, -999999);
            DisplayBackgroundImage = false;
            WindowsScreenOneIndex = this.WindowsScreenIndex + 1;
            TimePeriod = 0;
            AutomaticMode = true;
            this.StartOptions = StartOptions.Default;
            ScalingFactor = MonitorInfoHelper.GetScalingFactor(ScreenBounds.Width, WindowsName);
            ScaledBounds = MonitorInfoHelper.GetBounds(WindowsName);
        }

        /// <summary>
        /// Copies only the listed display and layout settings. BckgImageFrm is shared by reference,
        /// not duplicated. Managers, splash state, playlists, ScreenClientIp, ScalingFactor and
        /// ScaledBounds are not copied, so the clone keeps their defaults.
        /// </summary>
        public static ScreenInfo1 Clone(ScreenInfo1 scr)
        {
            ScreenInfo1 clone = new ScreenInfo1();
            clone.ScreenID = scr.ScreenID;
            clone.Name = scr.Name;
            clone.Resolution = scr.Resolution;
            clone.IsPrimaryScreen = scr.IsPrimaryScreen;
            clone.WindowsName = scr.WindowsName;
            clone.ScreenBounds = scr.ScreenBounds;
            clone.ScreenWorkingArea = scr.ScreenWorkingArea;
            clone.WindowsScreenIndex = scr.WindowsScreenIndex;
            clone.ScreenUniqueID = scr.ScreenUniqueID;
            clone.BackgroundImage = scr.BackgroundImage;
            clone.BckgImageFrm = scr.BckgImageFrm;
            clone.ContainerLocation = scr.ContainerLocation;
            clone.PercentSizeContainerLayout = scr.PercentSizeContainerLayout;
            clone.DisplayBackgroundImage = scr.DisplayBackgroundImage;
            clone.WindowsScreenOneIndex = scr.WindowsScreenOneIndex;
            clone.TimePeriod = scr.TimePeriod;
            clone.AutomaticMode = scr.AutomaticMode;
            clone.StartOptions = scr.StartOptions;
            return clone;
        }

    }
}
