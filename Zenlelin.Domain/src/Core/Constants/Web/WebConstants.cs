/*
 * Gathers the web side's shared names, endpoint paths, lifetimes, sizes and installer paths in one
 * place. Most members are const; the static readonly ones cannot be used in attribute arguments or
 * switch cases. Paths containing {0} need one format argument.
 */
namespace Zenlelin.Domain.Core.Constants.Web
{
    public static class WebConstants
    {
        /// <summary>
        /// Both connection names hold the same value, so a lookup by either name reads the same
        /// entry.
        /// </summary>
        public const string GatewayDefaultConnectionName = "DefaultConnection";

        public const string DataDefaultConnectionName = "DefaultConnection";

        public const string AdminAreaName = "Admin";

        public const string WallsAreaName = "Walls";

        public const string GatewayHubName = "GatewayHub";

        public const string SignalRDesktopConnectionsGroupName = "Desktop";

        public const string SignalRAndroidConnectionsGroupName = "Android";

        public const string SignalRWebConnectionsGroupName = "Web";

        public const string PlaylistsFilesFolderPath = "~/Files";

        public const string MonitorCacheName = "Monitors";

        /// <summary>
        /// A cache lifetime in seconds; MillisecondsInSecond supplies the factor 1000, so 10
        /// seconds becomes 10000 milliseconds.
        /// </summary>
        public const int CacheExpirationDelayInSeconds = 10;

        public static readonly int MillisecondsInSecond = 1000;

        public const string AngularClientHostConfigKey = "angularClientHost";

        public const string TwoFactorAuthSubConfigKey = "TwoFactorAuthSubKey";

        public const string GatewayTokenEndpoint = "/token";

        public const string DesktopClientTokenEndpoint = "/desktopToken";

        public const string AndroidClientTokenEndpoint = "/androidToken";

        public const string ApiTokenEndpoint = "/apiToken";

        public const string GatewaySignalREndpoint = "/signalr";

        /// <summary>
        /// Token lifetimes are counted in days and typed double, the type that TimeSpan.FromDays
        /// and DateTime.AddDays take; each refresh lifetime is twice its token lifetime, 14 against
        /// 7 and 60 against 30.
        /// </summary>
        public const double GatewayTokenExpirationDelayInDays = 7;

        /// <summary>
        /// 365000 days is about 1000 years, which still stays under DateTime's year 9999 limit when
        /// added to the current date.
        /// </summary>
        public const double AndroidTokenExpirationDelayInDays = 365000;

        public const double AgentTokenExpirationDelayInDays = 30;

        public const double GatewayRefreshTokenExpirationDelayInDays = 14;

        public const double AgentRefreshTokenExpirationDelayInDays = 60;

        public const string DataProtectorTokenProviderPurpose = "ASP.NET Identity";

        public const string VLCStrechToFitKey = "Strech_To_Fit";

        public const string VLCExecutableName = "vlc.exe";

        public static readonly string AuthorizationHeaderKey = "Authorization";

        public static readonly string ApiKeyAuthenticationType = "ApiKey";

        public static readonly string ApiKeyDomain = "monitorsanywhere";

        public const string SpireApiKeyConfigKey = "spireApiKey";

        public const int DefaultYearIfScheduleIsDaily = 1970;

        /// <summary>
        /// 1024 * 64 = 65536 bytes, that is 64 KB per buffer.
        /// </summary>
        public static readonly int BufferDownloadSize = 1024 * 64;

        public const string WebMContentType = "video/webm";

        public static readonly int VideoPreviewDurationInSeconds = 5;

        /// <summary>
        /// 30000 ms is 30 seconds; VideoPreviewDurationInSeconds above counts in seconds, so
        /// combining the two needs the factor 1000.
        /// </summary>
        public static readonly int DefaultSlideDurationInMiliseconds = 30000;

        /// <summary>
        /// {0} takes the installer version, so version 2.1 gives
        /// Content\Installers\RenmeMex-Setup-v2.1.exe, a relative path with Windows backslash
        /// separators.
        /// </summary>
        public static readonly string RenmeMexInstallerPath = @"Content\Installers\RenmeMex-Setup-v{0}.exe";

        /// <summary>
        /// {0} takes the whole APK file name rather than a version, unlike the installer path
        /// above.
        /// </summary>
        public static readonly string AndroidAgentInstallerPath = @"Content\Installers\{0}";

        public static readonly string RenmeMexInstallerFolderPath = @"Content\Installers\";

        public static readonly int DaysInYear = 365;

        public static readonly string ContentDispositionHeaderValue = "attachment";

        public static readonly string MediaTypeHeaderValue = "application/zip";

        public static readonly string PlainTextContentHeader = "text/plain";

        public static readonly string AccessControlHeaderName = "Access-Control-Expose-Headers";

        public static readonly string AccessControlHeaderValue = "Content-Disposition";

        public static readonly string DatabaseVersionControlTableName = "_DatabaseVersionControl";

        public static readonly string PDFFeatureKey = "pdf";

        public static readonly string WallFeatureKey = "wall";

        public static readonly string LinkFeatureKey = "link";

        public static readonly string ObsFeatureKey = "obs";

        public const int DefaultApplyPresetCountForResultionIssue = 1;
    }
}
