using log4net;
using System;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Reflection;
using AldeLix.Helpers;
using AldeLix.Walls.Helpers;
using Zenlelin.Common;
using Zenlelin.Common.Helpers;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.IO;
using AldeLix.DraroLio.Content_manager;
using AldeLix.Services.Auth;
using AldeLix.Forms;
using AldeLix.Services.ClientControl;
#region Proj
using Zenlelin.Domain.Core;
using Zenlelin.Domain.Core.Common.MonitorKey;
using Zenlelin.Domain.Core.Constants.Desktop;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.RealtimeInteraction.ReceivedDataModels;
using Zenlelin.Services.Constants;
using Zenlelin.Services.Helpers;
using Zenlelin.Domain.Core.Enumerations;
using AldeLix.DraroLio.Data_management;
using AldeLix.DraroLio.Data_management.Base;
using AldeLix.DraroLio.ScreenManager;
using AldeLix.DraroLio.Util.Exceptions;
using AldeLix.Services.UIworkers;
using AldeLix.Services;
using AldeLix.DraroLio.Info_classes;
#endregion

namespace AldeLix.Services.Singletones
{
    public class SetupService
    {
        #region Fields

        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly IUnitOfWork _unitOfWork = new UnitOfWork();

        private static readonly object _lockObject = new object();
        private static readonly object _padlock = new object();

        private static SetupService _instance;

        private static bool _isAuthentication = false;
        private static bool _toDecreaseSnapshot = false;

        private static System.Timers.Timer _playerTimer;

        private static bool _gatewayNotificationWIP = false;

        #endregion

        #region Properties

        public static System.Timers.Timer timer;
        public bool PendingChangeHost { get; set; }

        public static bool IsServerEnable { get; set; } = true;

        public static SetupService Instance
        {
            get
            {
                lock (_padlock)
                {
                    // Each construction subscribes this instance to the SignalR and tray events. A
                    // second instance would therefore duplicate the notifications, reloads and
                    // re-logins.
                    return _instance ?? (_instance = new SetupService());
                }
            }
        }

        #endregion

        #region Constructors

        public SetupService()
        {
            SignalRService.Connection.OnCommandStarted += arg =>
            {
                TrayIconService.Instance.ShowNotification(arg.Title, arg.Message, arg.Delay, arg.ToolTipIcon);
            };

            SignalRService.Connection.OnConnectionFalls += (isForcedRestart, reLogIn) => ForceReload(isForcedRestart, reLogIn);

            TrayIconService.Instance.LogOutClicked += (s, e) => ReLogin();

            TrayIconService.Instance.ExitClicked += (s, e) => ClosePlaylist();
        }

        #endregion

        #region Public methods

        public void Init(bool isForcedRestart = false)
        {
            TrayIconService.Init();

            ForceReload(isForcedRestart);

            if (SettingsService.SettingsService.Instance.Config.SnapshotInterval > 1)
            {
                _gatewayNotificationWIP = false;
                // The flag holds the temporary 1-second interval for about 10 s, during which
                // Timer_Tick skips restoring the configured interval. With a configured 30 s,
                // ticks fire every 1000 ms for 10 s, and the next tick after the flag clears sets
                // 30000 ms.
                _isAuthentication = true;
                timer.Enabled = true;
                _instance.ChangeSnapshotInterval(1);
                System.Threading.Thread.Sleep(10000);
                _isAuthentication = false;
            }
        }

        /// <summary>
        /// A System.Timers.Timer rejects an interval of zero or less, so seconds must be positive.
        /// For example, 5 gives 5000 ms. When toChangeCache is set, the cache policy is sent before
        /// the timer is touched.
        /// </summary>
        public async void ChangeSnapshotInterval(int seconds, bool toChangeCache = false)
        {
            if (toChangeCache) await ServerInteractionProvider.SendCachePolicyAsync(seconds);

            // Saving and restoring Enabled keeps a stopped timer stopped. For a running timer,
            // Stop followed by Start restarts the countdown at the new interval.
            bool enabledbckp = timer.Enabled;
            timer.Enabled = false;
            timer.Stop();
            timer.Interval = seconds * 1000;
            if(enabledbckp) timer.Start();
        }

        /// <summary>
        /// Only an unauthorized response maps to false. Any other exception from the
        /// synchronisation propagates to the caller.
        /// </summary>
        public bool IsTokenValid()
        {
            bool returnValue = true;

            try
            {
                SynchService.SynchWithServer();
            }
            catch (UnauthorizedResponseException ex)
            {
                _logger.Error(ex);
                returnValue = false;
            }

            return returnValue;
        }

        /// <summary>
        /// Returns the first DNS address of the requested family and throws when there is none.
        /// </summary>
        public static string GetLocalIPAddress(bool isIpv6 = false)
        {
            AddressFamily family = isIpv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork;
            System.Net.IPHostEntry host;
            host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (IPAddress ip in host.AddressList)
            {
                if (ip.AddressFamily == family)
                {
                    return ip.ToString();
                }
            }
            throw new System.Exception("No network adapters with an IPv4 address in the system!");
        }

        /// <summary>
        /// The whole reload runs under _lockObject, which it shares with ReLogin and ClosePlaylist,
        /// so these never interleave.
        /// </summary>
        public void ForceReload(bool isForcedRestart = false, bool reLogin = false)
        {
            lock (_lockObject)
            {
                try
                {
                    // An enum's GetHashCode returns its underlying value, so this writes the
                    // numeric value of None. That clears any stale trigger before the player timer
                    // is recreated.
                    SnapshotIntervalFileHelper.WriteFile(Zenlelin.Services.Enums.SnapshotIntervalTrigger.None.GetHashCode().ToString());
                    int snapshotInterval = SettingsService.SettingsService.Instance.Config.SnapshotInterval;
                    CacheFileHelper.WriteFile(StringConstants.CacheCheckerFile, snapshotInterval);

                    var uriBuilder = new UriBuilder
                    {
                        Scheme = SettingsService.SettingsService.Instance.Config.UseHttpsConnection
                            ? Uri.UriSchemeHttps
                            : Uri.UriSchemeHttp,
                        Host = SettingsService.SettingsService.Instance.Config.GatewayIp,
                        Port = SettingsService.SettingsService.Instance.Config.GatewayPort
                    };

                    // An unreachable gateway only triggers a notification and the reload
                    // continues. The failure surfaces through the exceptions thrown by the
                    // synchronisation below.
                    var serverIsReachable = HttpHelper.CanOpenUrl(uriBuilder.ToString());
                    if (!serverIsReachable)
                    {
                        if (uriBuilder.Host != "localhost" || uriBuilder.Host != GetLocalIPAddress() ||
                            uriBuilder.Host != Dns.GetHostName())
                        {
                            TrayIconService.Instance.ShowNotification(
                                TrayIconNotificationConstants.InternetConnectionFailedTitle,
                                TrayIconNotificationConstants.InternetConnectionFailedDescription,
                                1, ToolTipIcon.Error);
                        }
                    }

                    // StopTimer also sets _gatewayNotificationWIP, so ticks from the old timer
                    // skip sending until StartTimer runs at the end.
                    StopTimer();

                    // The new snapshot timer is created disabled. It starts only after screens are
                    // synced and the machine is registered.
                    timer = new System.Timers.Timer();
                    timer.Elapsed += Timer_Tick;
                    timer.Interval = SettingsService.SettingsService.Instance.Config.SnapshotInterval * 1000;

                    _playerTimer?.Dispose();
                    _playerTimer = new System.Timers.Timer();
                    // The player timer polls the snapshot trigger file every 1200 ms.
                    _playerTimer.Interval = 1200;
                    _playerTimer.Elapsed += PlayerTimer_Elapsed;
                    _playerTimer.Start();

                    // The first run builds the screen list, and later reloads refresh the existing
                    // list instead.
                    if (ScreenManager.ScreenInfoList == null)
                    {
                        ScreenManager.Init(isForcedRestart);
                    }
                    else
                    {
                        ScreenManager.RefreshScreensInfoListWithSynchData();
                    }

                    SynchService.SynchWithServer();

                    ScreenManager.ScreenInfoList?.ForEach(x => x.ContentManager.SynchSchedulesWithLocalData());

                    
                    // On re-login, LogOut has already closed the connection. Otherwise any
                    // existing connection is closed before Init creates a new one.
                    if (!reLogin) SignalRconnectionClose();

                    // Without a configured gateway address SignalR is not started, but the
                    // snapshot timer still is.
                    if (!String.IsNullOrEmpty(SettingsService.SettingsService.Instance.Config.GatewayIp))
                    {
                        SignalRService.Connection.Init(false);
                        SignalRService.Connection.RegisterMachine();
                    }

                    StartTimer();

                    // PendingChangeHost is cleared only after a successful reload, so
                    // CheckPendingReload retries after a failure.
                    _instance.PendingChangeHost = false;

                }
                catch (Exception exception)
                {
                    _logger.Error(exception);

                    // Unwraps nested AggregateExceptions down to the innermost one, so the type
                    // checks below see the real error.
                    while (exception is AggregateException && exception.InnerException != null)
                        exception = exception.InnerException;

                    // An unauthorized error stops snapshots and returns without any notification.
                    if (exception is UnauthorizedResponseException)
                    {
                        StopTimer();
                        return;
                    }

                    // On a connection failure the server is marked disabled and the reconnection
                    // timer takes over. Returning here skips the generic initialization notice.
                    if (exception is ConnectionFailureException)
                    {
                        TrayIconService.Instance.ShowNotification(TrayIconNotificationConstants.UnableConnectToRemoteServer,
                            TrayIconNotificationConstants.ProbablyConnectionRefused, 3, ToolTipIcon.Info);
                        ServerInteractionProvider.ReportErrorAsync(ReportErrorMessages.UnableConnectToRemoteServer, null, exception, Zenlelin.Domain.Core.Enumerations.ErrorType.ClientError);
                        _logger.Fatal("Unable to connect to remote server");
                        IsServerEnable = false;

                        ReconnectionTimerHelper.StartTimer();

                        return;
                    }

                    // There is no return, so an internal server error shows both this notification
                    // and the initialization one.
                    if (exception is InternalServerErrorException)
                    {
                        TrayIconService.Instance.ShowNotification(TrayIconNotificationConstants.InternalServerError, exception.Message, 5, ToolTipIcon.Error);
                        ServerInteractionProvider.ReportErrorAsync(string.Format(ReportErrorMessages.InternalServerErrorOccured, exception.Message), null, exception, Zenlelin.Domain.Core.Enumerations.ErrorType.ClientError);
                    }

                    TrayIconService.Instance.ShowNotification(TrayIconNotificationConstants.InitializationError, exception.Message, 5, ToolTipIcon.Error);
                    ServerInteractionProvider.ReportErrorAsync(string.Format(ReportErrorMessages.Initialization, exception.Message), null, exception, Zenlelin.Domain.Core.Enumerations.ErrorType.ClientError);
                }
            }
        }

        /// <summary>
        /// Setting _gatewayNotificationWIP makes any tick that is already queued exit without
        /// sending.
        /// </summary>
        public static void StopTimer()
        {
            if (timer != null)
            {
                timer.Enabled = false;
                _gatewayNotificationWIP = true;
            }
        }

        public static void StartTimer()
        {
            if (timer != null)
            {
                timer.Enabled = true;
                _gatewayNotificationWIP = false;
            }
        }

        /// <summary>
        /// This requires _instance to exist. It does nothing unless a host change is pending.
        /// </summary>
        public static void CheckPendingReload()
        {
            if(_instance.PendingChangeHost) _instance.ForceReload();
        }

        /// <summary>
        /// Every monitor in newScreens is registered under this machine. A null LocationName
        /// becomes "Untitled".
        /// </summary>
        public static async Task AddNewMonitorsAsync(IEnumerable<ScreenInfo1> newScreens)
        {
            string machineName = SettingsService.SettingsService.Instance.Config.LocationName;

            string clientVersion = ClientService.GetClientVersion();

            Machine machine = new Machine
            {
                PhysicalAddress = PhysicalAddressHelper.GetLocalPhysicalAddress(),
                Version = "v " + Assembly.GetExecutingAssembly().GetName().Version?.ToString(),
                Title = machineName ?? "Untitled",
                Monitors = newScreens.Select(screen => new Monitor()
                {
                    MachinePhysicalAddress = PhysicalAddressHelper.GetLocalPhysicalAddress(),
                    MonitorHandler = screen.ScreenID,
                    MonitorTitle = screen.Name,
                    DesktopVersion = clientVersion,
                    IsPrimary = screen.IsPrimaryScreen,
                    StartOptions = screen.StartOptions,
                    IdAssignedPlaylist = screen.AssignedPlaylist?.Id,
                    ScreenUniqueId = screen.ScreenUniqueID,
                    DuplicatedDeviceId = screen.DuplicatedScreenDeviceId
                }).ToList()
            };

            try
            {
                await ServerInteractionProvider.RegisterNewMonitorsAsync(machine);
            }
            catch (Exception exception)
            {
                _logger.Error(exception);

                while (exception is AggregateException && exception.InnerException != null)
                    exception = exception.InnerException;

                // Errors other than the three handled types are only logged.
                if (exception is UnauthorizedResponseException)
                {
                    StopTimer();
                    return;
                }

                if (exception is ConnectionFailureException)
                {
                    TrayIconService.Instance.ShowNotification(TrayIconNotificationConstants.UnableConnectToRemoteServer,
                        TrayIconNotificationConstants.ProbablyConnectionRefused, 3, ToolTipIcon.Info);
                    await ServerInteractionProvider.ReportErrorAsync(ReportErrorMessages.UnableConnectToRemoteServer, null, exception, Zenlelin.Domain.Core.Enumerations.ErrorType.ClientError);
                    IsServerEnable = false;

                    ReconnectionTimerHelper.StartTimer();
                }
                else if (exception is InternalServerErrorException)
                {
                    TrayIconService.Instance.ShowNotification(TrayIconNotificationConstants.InternalServerError, exception.Message, 5,
                        ToolTipIcon.Error);
                    await ServerInteractionProvider.ReportErrorAsync(string.Format(ReportErrorMessages.InternalServerErrorOccured, exception.Message), null, exception, Zenlelin.Domain.Core.Enumerations.ErrorType.ClientError);
                }
            }
        }

        /// <summary>
        /// Runs under _lockObject. Snapshots and the cache policy drop to 1 second before logging
        /// out.
        /// </summary>
        public static void ReLogin(bool showNotification = true)
        {
            lock (_lockObject)
            {
                _gatewayNotificationWIP = false;
                _isAuthentication = true;
                if(SettingsService.SettingsService.Instance.Config.SnapshotInterval > 1)
                {
                    _instance.ChangeSnapshotInterval(1, true);
                } else {
                    ServerInteractionProvider.SendCachePolicyAsync(1);
                }
                try
                {
                    Task.Run(() => LogOut()).GetAwaiter().GetResult();
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                }
                if(showNotification) TrayIconService.Instance.ShowNotification(TrayIconNotificationConstants.Unauthorized, TrayIconNotificationConstants.YouShouldReLogin, 3, ToolTipIcon.Error);

                var loginResult = LoginBox.Show();
                // A null dialog result returns immediately without clearing _isAuthentication.
                if (!loginResult.HasValue) return;
                else if (loginResult == DialogResult.OK)
                {
                    // Passing reLogin true skips closing SignalR, because LogOut already closed
                    // it. Afterwards the 1-second interval is held for 4 s and then restored. With
                    // a configured 20 s, that is 1000 ms for 4 s, then 20000 ms.
                    _instance.ForceReload(false, true);
                    if (SettingsService.SettingsService.Instance.Config.SnapshotInterval > 1)
                    {
                        _gatewayNotificationWIP = false;
                        _instance.ChangeSnapshotInterval(1);
                        System.Threading.Thread.Sleep(4000);
                        _instance.ChangeSnapshotInterval(SettingsService.SettingsService.Instance.Config.SnapshotInterval);
                    }
                }
                else
                {
                    _logger.Info("Login form closing without being logined");
                    // Cancelling exits the application only when no token is stored.
                    if (new TokenManager().Token == null)
                    {
                        Application.Exit();
                        return;
                    }
                }
                _isAuthentication = false;
            }
        }

        public static void UpdateToken()
        {
            new TokenManager().UpdateToken();
        }

        public static void TemporaryLogin(string key)
        {
            SignalRService.Connection.Init(true);
            SignalRService.Connection.TemporaryRegisterMachine(key);
        }

        #endregion

        #region Handlers

        /// <summary>
        /// Runs when the tray Exit item is clicked. It stops every screen's scheduler and sends a
        /// 1-second cache policy.
        /// </summary>
        private static void ClosePlaylist()
        {
            lock (_lockObject)
            {
                if (ScreenManager.ScreenInfoList != null)
                {
                    foreach (var screenInfo in ScreenManager.ScreenInfoList)
                    {
                        ScreenManager.StopPlaylistAppsScheduler(screenInfo);
                    }
                }
                if (SettingsService.SettingsService.Instance.Config.SnapshotInterval > 1)
                {
                    _instance.ChangeSnapshotInterval(1, true);
                }
                else
                {
                    ServerInteractionProvider.SendCachePolicyAsync(1);
                }
            }
        }

        /// <summary>
        /// Reads a one-character trigger from the snapshot interval file, and the file must hold at
        /// least one character. '1' switches to 1-second snapshots for 5 s and marks each package
        /// with ToDecreaseSnapshot. '2' applies only when the configured interval exceeds 10 s: it
        /// switches to 5-second snapshots with a matching cache policy for 15 s, then restores the
        /// configured value.
        /// </summary>
        private async void PlayerTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            var result = SnapshotIntervalFileHelper.ReadFile();
            if (result[0] == '1')
            {
                // Resetting the trigger to None before sleeping makes each request run once.
                // Elapsed events raised every 1200 ms during the sleep read None and do nothing.
                SnapshotIntervalFileHelper.WriteFile(Zenlelin.Services.Enums.SnapshotIntervalTrigger.None.GetHashCode().ToString());
                if (SettingsService.SettingsService.Instance.Config.SnapshotInterval > 1)
                {
                    _isAuthentication = true;
                    _toDecreaseSnapshot = true;
                    ChangeSnapshotInterval(1);
                    System.Threading.Thread.Sleep(5000);
                    _toDecreaseSnapshot = false;
                    _isAuthentication = false;
                }
            } else if (result[0] == '2') {
                SnapshotIntervalFileHelper.WriteFile(Zenlelin.Services.Enums.SnapshotIntervalTrigger.None.GetHashCode().ToString());
                if (SettingsService.SettingsService.Instance.Config.SnapshotInterval > 10)
                {
                    ChangeSnapshotInterval(5, true);
                    System.Threading.Thread.Sleep(15000);
                    ChangeSnapshotInterval(SettingsService.SettingsService.Instance.Config.SnapshotInterval, true);
                }
            }
        }

        /// <summary>
        /// _gatewayNotificationWIP keeps a new tick from sending while a previous package is still
        /// in flight, and while StopTimer has paused snapshots. On the unauthorized path the method
        /// returns before the final reset, so the flag stays set by StopTimer.
        /// </summary>
        private static async void Timer_Tick(object sender, EventArgs e)
        {
            if (_gatewayNotificationWIP) return;
            _gatewayNotificationWIP = true;

            var notObj = GetNotificationObject();

            try
            {
                if (notObj?.Screens != null)
                {
                    // Outside authentication windows each tick resyncs the interval with the
                    // configured value. A configured 30 s therefore replaces a temporary 1000 ms
                    // on the first tick after the window closes.
                    if (!_isAuthentication)
                    {
                        int newTimer = SettingsService.SettingsService.Instance.Config.SnapshotInterval * 1000;
                        if (timer.Interval != newTimer)
                        {
                            StopTimer();
                            timer.Interval = newTimer;
                            StartTimer();
                        }
                    }
                    await ServerInteractionProvider.SendNotificationPackageAsync(notObj);
                }
                else
                {
                    _logger.Error("Screen notification object is null");
                    TrayIconService.Instance.ShowNotification(TrayIconNotificationConstants.Error,
                        TrayIconNotificationConstants.UnableToGenerateClientNotificationData,
                        3, ToolTipIcon.Error);
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception);

                while (exception is AggregateException && exception.InnerException != null)
                    exception = exception.InnerException;

                if (exception is UnauthorizedResponseException)
                {
                    StopTimer();
                    return;
                }
                else if (exception is ConnectionFailureException)
                {
                    TrayIconService.Instance.ShowNotification(TrayIconNotificationConstants.UnableConnectToRemoteServer,
                        TrayIconNotificationConstants.ProbablyConnectionRefused, 3, ToolTipIcon.Info);
                    ServerInteractionProvider.ReportErrorAsync(ReportErrorMessages.UnableConnectToRemoteServer, null, exception, Zenlelin.Domain.Core.Enumerations.ErrorType.ClientError);
                    IsServerEnable = false;

                    ReconnectionTimerHelper.StartTimer();
                }
                else if (exception is InternalServerErrorException)
                {
                    TrayIconService.Instance.ShowNotification(TrayIconNotificationConstants.InternalServerError, exception.Message, 5,
                        ToolTipIcon.Error);
                    ServerInteractionProvider.ReportErrorAsync(string.Format(ReportErrorMessages.InternalServerErrorOccured, exception.Message), null, exception, Zenlelin.Domain.Core.Enumerations.ErrorType.ClientError);
                }
            }
            _gatewayNotificationWIP = false;
        }

        private static void SignalRconnectionClose()
        {
            if (SignalRService.Connection.ConnectionExists)
                SignalRService.Connection.Disconnect();
        }

        #endregion

        #region Methods

        private static ScreenFramesContainer GetNotificationObject()
        {
            ScreenFramesContainer returnValue;

            try
            {
                var screenShotsMapping = new Dictionary<ScreenInfo1, string>();

                // Captures each screen on its own thread. Screens with ShowImageInSnapshot off are
                // added with a null image. A screen whose capture throws is never added, so it is
                // missing from the package. The dictionary is shared across threads and is only
                // written under _padlock.
                var threads = ScreenManager.ScreenInfoList.Select(scr =>
                    new System.Threading.Thread(() =>
                    {
                        try
                        {
                            if (!scr.ShowImageInSnapshot)
                            {
                                lock (_padlock)
                                {
                                    if (!screenShotsMapping.ContainsKey(scr))
                                    {
                                        screenShotsMapping.Add(scr, null);
                                    }
                                }
                            }
                            else
                            {
                                using (var screenshot = new System.Drawing.Bitmap(scr.ScaledBounds.Width, scr.ScaledBounds.Height))
                                {
                                    using (var graphics = System.Drawing.Graphics.FromImage(screenshot))
                                    {
                                        var bounds = new Size(scr.ScaledBounds.Width, scr.ScaledBounds.Height);
                                        graphics.CopyFromScreen(scr.ScaledBounds.Left, scr.ScaledBounds.Top, 0, 0, bounds);
                                        using (var resized = new System.Drawing.Bitmap(screenshot, new Size(scr.ImageResolutionWidth, scr.ImageResolutionHeight)))
                                        {
                                            string s = null;
                                            using (var ms = new MemoryStream())
                                            {
                                                var info = ImageCodecInfo.GetImageEncoders().FirstOrDefault(e => e.FormatID == ImageFormat.Jpeg.Guid);
                                                // If no JPEG encoder is found, the screen is still
                                                // added with a null image.
                                                if (info != null)
                                                {
                                                    using (var ep = new EncoderParameters(1))
                                                    {
                                                        // Previews wider than 220 px are encoded at quality
                                                        // 100, and smaller ones at quality 60.
                                                        long qualityParam = scr.ImageResolutionWidth > DesktopConstants.DefaultImageResolutionWidth ? 100L : 60L;
                                            
                                                        using (var ep1 = new EncoderParameter(Encoder.Quality, qualityParam))
                                                        {
                                                            ep.Param[0] = ep1;
                                                            resized.Save(ms, info, ep);
                                                
                                                            s = Convert.ToBase64String(ms.ToArray());
                                                        }

                                                    }
                                                }
                                            }

                                            lock (_padlock)
                                            {
                                                if (!screenShotsMapping.ContainsKey(scr))
                                                {
                                                    screenShotsMapping.Add(scr, s);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.Info($"Error while creating notification object: {ex}");
                        }
                    })).ToList();

                foreach (var thread in threads)
                    thread.Start();

                foreach (var thread in threads)
                    thread.Join();

                // The order of screens follows which capture thread added its entry first, not the
                // order of ScreenInfoList.
                var screens = screenShotsMapping.Select(scrKv =>
                {
                    var screenInfo = scrKv.Key;
                    var contentManager = screenInfo.ContentManager;
                    var app = contentManager?.CurrentApp;
                    var isSchedulerRunning = screenInfo.IsSchedulerRunning();
                    var playlist = contentManager?.Playlist;
                    // The playlist item is matched by application ID. Without a match the reported
                    // type defaults to App.
                    var playlistItem = app != null && playlist?.PlaylistItems != null && playlist.PlaylistItems.Any()
                        ? playlist.PlaylistItems.FirstOrDefault(pi => pi.Id == app.ID) : null;

                    return new ClientScreen()
                    {
                        Image = scrKv.Value,
                        IsPrimary = screenInfo.IsPrimaryScreen,
                        IsSplashEnabled = screenInfo.SplashIsOpen,
                        IsSimplifiedSplashEnabled = screenInfo.SimplifiedSplashIsOpen,
                        ScreenId = screenInfo.ScreenID,
                        ScreenIndex = screenInfo.WindowsScreenIndex,
                        ScreenName = screenInfo.Name,
                        ScreenContentStatus = screenInfo.IsPending
                            ? ScreenContentStatus.Pending
                            : (isSchedulerRunning ? ScreenContentStatus.Running : ScreenContentStatus.Stopped),
                        ScreenContentMode = contentManager.ContentMode,
                        ScheduleId = contentManager._Schedule?.Id,
                        PlaylistId = playlist?.Id,
                        PdfPlaylistId = playlist?.PdfPlaylistId,
                        PlaylistItemType = (PlaylistItemType?)playlistItem?.PlaylistItemType ?? PlaylistItemType.App,
                        ApplicationId = app?.ID,
                        ApplicationTitle = app?.Title,
                        PlaylistTitle = playlist?.PlaylistTitle,
                        AppTimeLeft = playlist == null || playlist.IsRepeated || contentManager.ContentMode != ScreenContentMode.SingleApp
                            ? contentManager.TimeLeft : (TimeSpan?) null,
                        AppPercentProgress = playlist == null || playlist.IsRepeated || contentManager.ContentMode != ScreenContentMode.SingleApp
                            ? contentManager.PerecentProgress : (int?) null,
                        ToDecreaseSnapshot = _toDecreaseSnapshot
                    };
                }).ToList();

                returnValue = new ScreenFramesContainer
                {
                    Screens = screens,
                    MachinePhysicalAddress = PhysicalAddressHelper.GetLocalPhysicalAddress(),
                    MachineName = SettingsService.SettingsService.Instance.Config.LocationName
                };
            }
            catch (Exception ex)
            {
                _logger.Error("Some error while getting screen notification object", ex);
                returnValue = null;
            }

            return returnValue;
        }

        private static async Task LogOut(bool clearToken = true)
        {
            // Group names are collected while the screen list is still available, before the
            // monitor caches are cleared.
            var groupNames = new List<string>();
            var physicalAddress = PhysicalAddressHelper.GetLocalPhysicalAddress();
            if (ScreenManager.ScreenInfoList != null)
            {
                foreach (var screen in ScreenManager.ScreenInfoList)
                {
                    var groupName = MonitorKey.CreateFormattedString(physicalAddress, screen.ScreenID);

                    groupNames.Add(groupName);

                    ScreenManager.StopPlaylistAppsScheduler(screen);
                }
            }
            ScreenManager.ClearMonitorsInfoCache();

            _unitOfWork.ScreensRepository.ClearScreensData();
            SynchService.DeleteAllPlaylistData();

            _playerTimer.Dispose();
            timer.Dispose();
            StopTimer();

            SignalRconnectionClose();

            // Cache-change notices go out after the connection is closed. The token is cleared
            // only after all of them.
            foreach (var groupName in groupNames)
            {
                await ServerInteractionProvider.CacheChangedAsync(groupName);
            }

            if (clearToken) new TokenManager().ClearToken();
        }

        #endregion

    }
}
