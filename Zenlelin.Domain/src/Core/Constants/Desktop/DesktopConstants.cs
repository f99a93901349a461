/*
 * Shared settings for the desktop client: timings, retry counts, file and folder names, image
 * sizes, local service and socket endpoints, process launch paths and user-facing texts. const
 * members are copied into each compiled caller, so changing one needs those callers rebuilt, while
 * static readonly members are read at run time. DesktopClientName and DesktopClientNameWithVersion
 * are plain static and can be reassigned while running. Nested static classes group browser launch
 * switches.
 */
using System;
using static System.Environment;

namespace Zenlelin.Domain.Core.Constants.Desktop
{
    public static class DesktopConstants
    {
        /// <summary>
        /// Together with the attempt count below, 42 attempts spaced 13 seconds apart span 546
        /// seconds, a little over nine minutes.
        /// </summary>
        public const int SignalRReconnectDelayInSeconds = 13;
        public const int SignalRReconnectAttemptsNumber = 42;
        public const int UserIdArgumentIndex = 1;


        public const string AppFilesFolder = "zenlelin-client";
        public const string AppPlaylistFilesFolder = "playlist-data";

        public const int NULL_INT_VALUE = -999999;

        public const string UrlPrefix = "http://";
        public const string UrlSecuredPrefix = "https://";

        /// <summary>
        /// Bare file names with no folder part; any location has to be joined on by the caller.
        /// </summary>
        public const string DataFileName = "data.json";
        public const string ConfigsFileName = "configs.json";
        public const string SynchDBFileName = "synch.json";
        public const string SchedulesFileName = "schedules.json";
        public const string AuthFileName = "auth.json";

        /// <summary>
        /// An enum value can be a const; the actual folder is resolved per machine through
        /// Environment.GetFolderPath, which the static using makes available unqualified.
        /// </summary>
        public const SpecialFolder ApplicationAllowedPath = SpecialFolder.CommonApplicationData;

        /// <summary>
        /// The doubled backslash is an escape in a regular literal, so the runtime value is a
        /// single-backslash absolute path on drive C.
        /// </summary>
        public const string PlaylistResourcesFilesDirectory = "C:\\zenlelin-playlist-data";
        /// <summary>
        /// Holds the same text as BravavanFolderName further down; the two are separate literals
        /// and must be changed together.
        /// </summary>
        public const string DefaultAppFolder = "Bravavan Technologies";

        public const int DefaultDurationInSeconds = 60;

        public const int DefaultSnapshotInterval = 1;
        public const int MinCacheIntervalForDCT = 10;
        public const int DefaultCacheIntervalForDCT = 5;

        public const bool DefaultHasProxy = false;

        /// <summary>
        /// The lowered size is exactly half of the default in each direction, 220×140 to 110×70, so
        /// the 11:7 aspect ratio is kept.
        /// </summary>
        public const int DefaultImageResolutionWidth = 220;

        public const int DefaultImageResolutionHeight = 140;

        public const int LoweredImageResolutionWidth = 110;

        public const int LoweredImageResolutionHeight = 70;

        /// <summary>
        /// The maximum screenshot length
        /// </summary>
        public const int MaxContentLength = 2 * 1024 * 1024;

        public const int DefaultSpacedeskStartPlayingDelay = 0;
        public const int DefaultOSBASEStartPlayingDelay = 30;

        #region MonitorsIdentificationSettings

        /// <summary>
        /// Ten attempts 200 ms apart give up after about two seconds of trying.
        /// </summary>
        public const int MaxAttemptsToCloseIdentificationSpash = 10;
        public const int TimeBetweenEachSplashClosingAttemptInMs = 200;

        public const int DefaultSplashTimeoutInSeconds = 5;
        public const int DefaultNotificationTimeoutInSeconds = 5;

        /// <summary>
        /// Ends with "Details: " so the exception text is appended directly after it.
        /// </summary>
        public const string ErrorWhileKillingSplash = "Error appeared while killing splash. Details: ";

        #endregion

        public const int ProtocolType = 0;
        public const int DefaultHour = 0;
        public const int DefaultMinutes = 0;
        public const int DefaultSeconds = 0;
        public const int DefaultDataStyle = 0;

        #region WebService (RENMEMEXService)

        /// <summary>
        /// Ends with a slash, and the JSON endpoint starts with one, so joining them must drop one
        /// slash.
        /// </summary>
        public static readonly string WebServiceUrl = "http://localhost:60665/";
        public static readonly string WebServiceJsonEndpoint = "/JSON/";
        /// <summary>
        /// HTTP method and content-type header values for posting JSON encoded as UTF-8.
        /// </summary>
        public static readonly string WebServicePostRequest = "POST";
        public static readonly string WebServiceRequestJsonContent = "application/json; charset=utf-8";

        public static readonly string RenmeMexServiceIsNotRunningMessage =
            "RenmeMex service is not running";

        public static readonly string ErrorMessage = "Error";

        /// <summary>
        /// Process exit code value, kept as a static readonly int rather than a const.
        /// </summary>
        public static readonly int ExitCode1 = 1;

        #endregion

        #region Client-To-Client Packages Sharing

        /// <summary>
        /// Interval in milliseconds in which client performs reconnection to processing server;
        /// </summary>
        public static readonly int ReconnectionTimerInterval = 1000;

        /// <summary>
        /// Interval in milliseconds which is waited before sharing data.
        /// </summary>
        /// <remarks>
        /// Actually this is sort of "magic number" which is based on testing.
        /// Increase/decrese by 1 ms is allowed.
        /// </remarks>
        public static readonly int Milliseconds50 = 50;

        /// <summary>
        /// Byte count in kilobyte
        /// </summary>
        public static readonly int BytesInKilobyte = 1024;

        /// <summary>
        /// Default socket endpoint values; the port is one above the local web service port in
        /// WebServiceUrl.
        /// </summary>
        public static readonly string DefaultSocketHost = "8.8.8.8";
        /// <summary>
        /// IPv4 loopback address, which refers to the local machine.
        /// </summary>
        public static readonly string DefaultIpAddress = "127.0.0.1";
        public static readonly int DefaultSocketPort = 60666;

        #endregion

        #region Message types
        public static readonly string SchemaClassName = "Computer";

        public static readonly string NetworkComputerPath = "WinNT:";

        public static readonly string LookingForGateway = "Looking for Gateway";

        public static readonly string PleaseWait = "Please wait...";

        public static readonly string GatewayMessage = "Gateway Message";

        public static readonly string Unauthorized = "Unauthorized";

        public static readonly string ConnectedToGateway = "Connected to Gateway!";
        public static readonly string OperationFailed = "Operation Failed";

        #endregion
        public static string DesktopClientName = "MonitorsAnywhere Agent";
        /// <summary>
        /// Composite format string: string.Format(DesktopClientNameWithVersion, "2.1") puts the
        /// version after the "v".
        /// </summary>
        public static string DesktopClientNameWithVersion = "MonitorsAnywhere Agent v{0}";
        public static readonly string ClientMutexName = "MonitorsAnywhereClientMutex";

        /// <summary>
        /// Same text as DefaultAppFolder above; the full installer path further down also contains
        /// it literally.
        /// </summary>
        public static readonly string BravavanFolderName = "Bravavan Technologies";
        public static readonly string ChromeLauncherFilesFolderName = "ChromeLauncherFiles";
        public static readonly string ChromeLauncherStartConfigsFolderName = "ChromeLauncherStart";
        public static readonly string ResourceFilesFolderName = "IncludedResources";
        public static readonly string OSBaseFolderName = "OSBase";
        public static readonly string OSBaseLicenseFileName = "OSBase_Keys_{0}.txt";
        public static readonly string OSBaseLicensePackageName = "OSBase license keys";

        /// <summary>
        /// Absolute path that combines BravavanFolderName, AppFilesFolder and
        /// UpdateClientInstallerName. Keep it in step with those values.
        /// </summary>
        public static readonly string UpdateClientInstallerPath =
            "C:\\ProgramData\\Bravavan Technologies\\zenlelin-client\\RenmeMex_Setup.exe";

        public static readonly string UpdateClientInstallerName = "RenmeMex_Setup.exe";
        /// <summary>
        /// An interpolated string with no holes, so its value is just the fixed path of the shell
        /// executable under system32.
        /// </summary>
        public static readonly string PowerShellFilePath = $"C:\\windows\\system32\\windowspowershell\\v1.0\\powershell.exe";
        public static readonly string FilePrefix = @"/file:";

        /// <summary>
        /// The loop bound times the per-loop delay gives the longest total wait: 150 × 50 = 7,500.
        /// </summary>
        public static readonly int MaxLoopCountForFixBrowserProcess = 150;
        public static readonly int LoopDelayToFixBrowserProcess = 50;
        /// <summary>
        /// Likewise 50 loops × 100 gives an upper bound of 5,000 while waiting for a handle.
        /// </summary>
        public static readonly int MaxLoopCountForFixHandle = 50;
        public static readonly int WaitingForHandleTime = 100;
        public static readonly int FreezeThreadTime = 2000;
        public static readonly int FreezeThreadTimeToRunPowerPoint = 2000;
        public static readonly int StartContentFreezingTime = 200;
        public static readonly int FreezeBetweenStartingBigPpt = 1300;
        public static readonly int MaxPowerPointFileSizeToPlayAsync = 2000;
        public static readonly int FreezeThreadTimeToLoadChromeProcess = 1000;
        public static readonly int FreezeThreadTimeToLoadEdgeProcess = 1000;

        public static readonly int FreezeThreadTimeToRunExcel = 1000;
        public static readonly int FreezeBetweenStartingBigExel = 1000;

        public static readonly int FreezeThreadTimeToRunVLC = 2000;
        public static readonly int FreezeBetweenStartingBigVLC = 2000;

        public static readonly int FreezeThreadTimeToRunMCL = 100;
        public static readonly int FreezeThreadTimeToRunRealVNC = 2000;
        /// <summary>
        /// Ten times the matching start wait above, 20,000 against 2,000.
        /// </summary>
        public static readonly int FreezeBetweenStartingBigRealVNC = 20000;
        public static readonly int FreezeToSetCursorOnEdgeBrowser = 2000;
        
        public static readonly int FreezeVLCinStartupOption= 1500;

        #region ScreenManager constants

        /// <summary>
        /// Reached as DesktopConstants.ScreenManager.Chrome.KeysAfterTarget; the nesting only
        /// groups names.
        /// </summary>
        public static class ScreenManager
        {
            #region chrome related constants

            public static class Chrome
            {
                #region Playlist Launch

                /// <summary>
                /// Command-line switches placed after and before the launch target respectively
                /// when building the arguments.
                /// </summary>
                public static readonly string KeysAfterTarget = "--new-window";
                public static readonly string KeysBeforeTarget = "-no-default-browser-check";

                #endregion
            }

            #endregion
        }

        #endregion
    }

    /// <summary>
    /// Lowercase snake_case codes are compared as exact strings, so a change in case or spelling
    /// stops them from matching.
    /// </summary>
    public static class AuthResponseMessagesConstants
    {
        public const string GatewayUnknownUserMessage = "unknown_user";
        public const string GatewayUnconfirmedUserMessage = "unconfirmed_user";
        public const string GatewayDeletedUserMessage = "deleted_user";
        public const string GatewayAccountDisabled = "disabled_account";
        public const string GatewayPasswordExpiredMessage = "password_expired";

        public const string GatewayInvalidGrantMessage = "invalid_grant";

        public const string GatewayInvalidCode = "invalid_code";
    }
}
