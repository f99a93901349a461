/*
 * Report texts for desktop failures, most of them format strings whose {0} takes the error detail.
 * Many have a short title counterpart of similar name in TrayIconNotificationConstants, such as
 * GettingDriverOnMachine and GettingDriverOnMachineError.
 */
namespace Zenlelin.Domain.Core.Constants.Desktop
{
    public static class ReportErrorMessages
    {
        /// <summary>
        /// No colon precedes {0} in these four, so string.Format(ForwardOperation, "timeout") gives
        /// "Forward operation error timeout".
        /// </summary>
        public static readonly string ForwardOperation = "Forward operation error {0}";
        public static readonly string BackwardOperation = "Backward operation error {0}";
        public static readonly string RefreshAttemptFailed = "Refresh attempt failed: {0}";
        public static readonly string PlaylistStartFailed = "Playlist start failed {0}";
        /// <summary>
        /// These four are complete sentences with no placeholder.
        /// </summary>
        public static readonly string MonitorHandlerIsNull = "Monitor Handler is null";
        public static readonly string UnknownError = "Unknown Error occured while starting process";
        public static readonly string NoLauncherFoundOnSpecifiedPath = "No launcher found on specified path";
        public static readonly string UnableConnectToRemoteServer = "Unable to connect to remote server. Probably connection refused";
        /// <summary>
        /// From here on, a colon and space separate the text from the detail inserted at {0}.
        /// </summary>
        public static readonly string InternalServerErrorOccured = "Internal server error occured: {0}";

        public static readonly string Initialization = "Initialization Error: {0}";
        public static readonly string UpdatingPlaylist = "Error while updating playlist: {0}";
        public static readonly string StartingPlaylist = "Error while starting playlist: {0}";
        public static readonly string StartingSingleAppPlaylist = "Error while starting single app playlist: {0}";
        public static readonly string CannotInitializeScheduler = "Cannot initialize scheduler: {0}";
        public static readonly string UpdatingAppsInOngoingPlaylist = "An error occured while updating apps in ongoing playlist: {0}";
        public static readonly string RemovingAppFromOngoingPlaylist = "An error occured while removing app from ongoing playlist: {0}";
        public static readonly string AddingAppToOngoingPlaylist = "An error occured while adding app to ongoing playlist: {0}";

        public static readonly string NotAutomaticSchedulerMustHaveAtLeastOneRunningApp = 
            "Not automatic scheduler must have at least one running app";

        /// <summary>
        /// Identical in text to the TrayIconNotificationConstants field of the same name; the two
        /// are separate literals.
        /// </summary>
        public static readonly string AttemptDeleteAppOnScreen = "Attempt to delete app on screen! The app will be removed after it ends work";

        public static readonly string UnableToConnectToDatabaseEngine =
            "Unable to connect to the database. Make sure you have permission to your database engine. Contact your system administrator.";

        /// <summary>
        /// {0} appears twice and string.Format fills both from one argument, e.g. "Change path to
        /// the player or make sure player is installed on the path specified."
        /// </summary>
        public static readonly string ApplicationDoesNotExistOnPaths =
            "Could not find application on paths specified. Change path to the {0} " +
            "or make sure {0} is installed on the path specified.";

        /// <summary>
        /// Every entry from here down follows the pattern "An error occured while ...: {0}", with
        /// the detail at the end.
        /// </summary>
        public static readonly string GettingDriverOnMachine = "An error occured while getting driver name: {0}";
        public static readonly string GettingCurrentPreset = "An error occured while getting current preset: {0}";
        public static readonly string RefreshingCurrentPreset = "An error occured while refreshing preset: {0}";
        public static readonly string ApplyingCurrentPreset = "An error occured while applying preset: {0}";
        public static readonly string AdjustingMonitor = "An error occured while adjusting monitor: {0}";
        public static readonly string WallCalibration = "An error occured while wall calibration: {0}";
        public static readonly string TurningOnIdentifyScreens = "An error occured while enabling identify screens: {0}";
        public static readonly string TurningOffIdentifyScreens = "An error occured while disabling identify screens: {0}";
        public static readonly string RestartingDesktopClient = "An error occured while restarting desktop client: {0}";
        public static readonly string CheckingDesktopClientRights = "An error occured while checking desktop client rights: {0}";
        public static readonly string CheckingDesktopClientReadyToUsage = "An error occured while checking desktop client is ready to usage: {0}";
        public static readonly string ResettingMonitors = "An error occured while resetting monitors: {0}";

    }
}
