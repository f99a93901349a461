/*
 * Short fixed captions and texts for tray notifications. None contain placeholders, so they are
 * shown exactly as written. Several pair with longer format strings in ReportErrorMessages that
 * carry the details.
 */
namespace Zenlelin.Domain.Core.Constants.Desktop
{
    public static class TrayIconNotificationConstants
    {
        /// <summary>
        /// Titles such as this one pair with ReportErrorMessages.ForwardOperation, which holds the
        /// detailed text.
        /// </summary>
        public static readonly string ForwardOperationError = "Forward operation error";
        public static readonly string BackwardError = "Backward error";
        public static readonly string RefreshError = "Refresh error";
        public static readonly string StartError = "Start error";
        public static readonly string InternalServerError = "Internal server error";
        public static readonly string InitializationError = "Initialization Error";
        public static readonly string Error = "Error";
        public static readonly string Warning = "Warning";
        public static readonly string Unauthorized = "Unauthorized";
        public static readonly string SomethingWentWrong = "Something went wrong";
        public static readonly string RemovingApplicationError = "Error on removing application";
        public static readonly string AddingApplicationError = "Error on adding application";
        public static readonly string UpdatingApplicationError = "Error on updating application";
        public static readonly string UpdatingCurrentApplicationError = "Error on updating current application";
        public static readonly string UnexpectedError = "Unexpected error";
        public static readonly string CriticalError = "Critical error";
        public static readonly string PlaylistWillStop = "Playlist will stop";
        /// <summary>
        /// The trailing newline makes whatever is appended start on its own line.
        /// </summary>
        public static readonly string CannotInitializeScheduler = "Cannot initialize scheduler \n";
        public static readonly string NoLauncherFoundOnSpecifiedPath = "No launcher found on specified path";
        /// <summary>
        /// This field and the next together hold the two sentences that
        /// ReportErrorMessages.UnableConnectToRemoteServer keeps as one string.
        /// </summary>
        public static readonly string UnableConnectToRemoteServer = "Unable to connect to remote server";
        public static readonly string ProbablyConnectionRefused = "Probably connection refused";
        public static readonly string YouShouldReLogin = "You should re-login to continue";
        /// <summary>
        /// Title and description pair for a lost internet connection.
        /// </summary>
        public static readonly string InternetConnectionFailedTitle = "Internet connection failed";
        public static readonly string InternetConnectionFailedDescription = "Please check your internet connection";
        /// <summary>
        /// Full sentence, not a title, announcing that the client will reload.
        /// </summary>
        public static readonly string CriticalErrorReloadMessage = "Some critical error occurred, the client will be reloaded";

        /// <summary>
        /// Identical in text to the ReportErrorMessages field of the same name.
        /// </summary>
        public static readonly string NotAutomaticSchedulerMustHaveAtLeastOneRunningApp = 
            "Not automatic scheduler must have at least one running app";
        public static readonly string RefreshOnclyCanOnPlaylistWithSingleApp =
            "Refresh only can be executed on playlists with single app";

        /// <summary>
        /// Also duplicated word for word in ReportErrorMessages.
        /// </summary>
        public static readonly string AttemptDeleteAppOnScreen = "Attempt to delete app on screen! The app will be removed after it ends work";

        /// <summary>
        /// The concatenation yields "In order to report the problem please click:
        /// Help-&gt;About-&gt;Generate Report Package.", a menu path.
        /// </summary>
        public static readonly string ReportTheProblem =
            "In order to report the problem please click: " +
            "Help->About->Generate Report Package.";

        public static readonly string UnableToGenerateClientNotificationData = "Unable to generate client notification data";

        /// <summary>
        /// Each title from here down matches one "An error occured while ..." entry in
        /// ReportErrorMessages, in the same order.
        /// </summary>
        public static readonly string GettingDriverOnMachineError = "Getting driver name error";
        public static readonly string GettingCurrentPresetError = "Getting current preset error";
        public static readonly string RefreshingPresetError = "Refreshing preset error";
        public static readonly string ApplyingPresetError = "Applying preset error";
        public static readonly string AdjustingMonitorError = "Adjusting monitor error";
        public static readonly string WallCalibrationError = "Wall calibration error";
        public static readonly string TurningOnIdentifyScreensError = "Turning on Identify screens error";
        public static readonly string TurningOffIdentifyScreensError = "Turning off Identify screens error";
        public static readonly string RestartingDesktopClientError = "Restarting desktop client error";
        public static readonly string CheckingDesktopClientRightsError = "Checking desktop client rights error";
        public static readonly string CheckingDesktopClientIsReadyToUseageError = "Checking desktop client is ready to usage error";
        public static readonly string ResettingMonitorsError = "Resetting monitors error";
    }
}
