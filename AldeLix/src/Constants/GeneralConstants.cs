namespace AldeLix.Constants
{
    /// <summary>
    /// Values the agent uses in several places: start arguments, request headers, window titles
    /// it waits on, and parameters added to players' command lines.
    /// </summary>
    public static class GeneralConstants
    {
        /// <summary>
        /// First start argument of an agent restarted with admin rights; the user id follows it.
        /// </summary>
        public static readonly string RestartArgument = "-restart";
        public static readonly string VerbToProcessRunAsAdmin = "runas";

        public static readonly string AuthorizationHeaderName = "Authorization";
        public static readonly string BearerPrefix = "Bearer ";
        public static readonly string UserAgentValue = "Mozilla/5.0 (Windows NT 10.0; Win64; x64) AldeLix";

        /// <summary>
        /// Thumbprint of the server certificate the agent trusts: SHA-1 as upper-case hex.
        /// </summary>
        public static readonly string CertificateThumbprint = "A1B2C3D4E5F60718293A4B5C6D7E8F9012345678";

        /// <summary>
        /// The server's Web.config; {0} is the "Monitors AnyWhere" installation folder.
        /// </summary>
        public static readonly string ServerConfigsFilePath = "{0}\\WEB.Server\\web.config";

        public static readonly int MaxAttemptsToGetMachineData = 5;
        public static readonly int TimeToWaitOnEachAttemptToGetMachineDataInMiliseconds = 3000;

        public static readonly string PresetPackageName = "preset";

        /// <summary>
        /// Stands in an application's path until a real one is set.
        /// </summary>
        public static readonly string FUL_PATH_DEFAULT_TEXT = "Full path is not set";

        public static readonly string UntitleWindowTitle = "Untitled - Google Chrome";
        public static readonly string RestorePagesWindowTitle = "Restore pages";

        /// <summary>
        /// Matches a display name and the backslash after it, e.g. "\\.\DISPLAY2\" in
        /// "\\.\DISPLAY2\Monitor0"; the caller drops the backslash.
        /// </summary>
        public static readonly string PatternForGettingClearDisplayName = @"\\\\\.\\DISPLAY\d+\\";

        /// <summary>
        /// Height of the Windows task bar, in pixels.
        /// </summary>
        public static readonly int DefaultTaskPanelHeight = 40;

        public static readonly string DisablePrivacyNetworkPoliciesParameter = "--no-metadata-network-access";
        public static readonly string NoOverlayParameter = "--no-overlay";
        public static readonly string ApplyVlcConfigurationParameter = "--no-qt-privacy-ask";

        public static readonly string OpenSquareBracketStringEntry = "[";
        public static readonly string QuotesStringEntry = "\"";
        public static readonly char EqualitySymbol = '=';
    }
}
