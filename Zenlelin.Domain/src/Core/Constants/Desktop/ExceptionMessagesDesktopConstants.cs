/*
 * Exception and log message texts for the desktop client. Entries with {0}, {1} or {2} are
 * composite format strings filled by string.Format in argument order. Entries ending in ": " or
 * "-" are prefixes that callers append details to. An interpolated entry with no holes is just a
 * fixed string.
 */
using System;
using Newtonsoft.Json;

namespace Zenlelin.Domain.Core.Constants.Desktop
{
    public static class ExceptionMessagesDesktopConstants
    {
        public static readonly string UnknownPlaylistHandlingType = "Unknown playlist handling type";
        public static readonly string UnknownPlaylistChangesType = "Unknown playlist changes type";

        /// <summary>
        /// The trailing ": " lets the package text or error be appended directly.
        /// </summary>
        public static readonly string PlayerHandlingCommandPackage = "PlayerHandlingCommandPackage: ";
        public static readonly string StartSchedulerCommandPackage = "StartSchedulerCommandPackage: ";

        /// <summary>
        /// {0} receives the screen identifier, e.g. "Screen 2 was not found!".
        /// </summary>
        public static readonly string ScreenNotFound = "Screen {0} was not found!";
        public static readonly string CannotClose = "Cannot close {0}";
        public static readonly string ScreenNameIsRequired = "Screen name is required";
        public static readonly string PlaylistAccessViolation = "Playlist access violation";

        /// <summary>
        /// The placeholder sits inside single quotes, so the name appears quoted in the result.
        /// </summary>
        public static readonly string MonitorNameIsNotPresentInMonitorsInfo =
            "'{0}' is not present in MonitorsInfo";

        public static readonly string ScreenIDNotExist = "screenID {0} does not exist";

        public static readonly string PluggedMonitorsHasChanged =
            "Plugged monitors has changed. Press Ok to refresh.";

        public static readonly string ProblemsWithConnectingToServer =
            "Problems with connecting to server. Details: {0}";

        public static readonly string ConfigFileWasNotFound = "Config file was not found";

        /// <summary>
        /// The $ prefix has no holes, so this and the next two values are plain fixed strings.
        /// </summary>
        public static readonly string GetSessionUserTokenFailed =
            $"StartProcessAsCurrentUser: GetSessionUserToken failed.";

        public static readonly string CreateEnvironmentBlockFailed =
            $"StartProcessAsCurrentUser: CreateEnvironmentBlock failed.";

        /// <summary>
        /// Ends with "Error Code -" so a numeric code can be appended straight after the dash.
        /// </summary>
        public static readonly string CreateProcessAsUserFailed =
            $"StartProcessAsCurrentUser: CreateProcessAsUser failed.  Error Code -";

        public static readonly string StartingSingleAppSchedulerWithMoreThanOneApp =
            "Starting SingleApp scheduler with more than one app";

        public static readonly string CanNotStartRequestWhileOtherPlaylistRunning =
            "Can't start your request while other playlist is running";

        /// <summary>
        /// nameof(IntPtr) is evaluated at compile time, so the value reads "GCHandle Target could
        /// not be cast as List&lt;IntPtr&gt;".
        /// </summary>
        public static readonly string GCHandleTargetCouldNotBeCastAsListIntPtr =
            $"GCHandle Target could not be cast as List<{nameof(IntPtr)}>";

        public static readonly string UnableRetrieveTheKnownFolderPath =
            "Unable to retrieve the known folder path. It may not be available on this system.";

        #region SignalRApiConstants Exceptions
        public static readonly string MissingToken = "Missing token";

        public static readonly string InternalServerErrorWhileSendingLocalDataPackage =
            "Internal server error while sending local data package";

        public static readonly string InternalServerErrorWhileNotifyWebClientWithConnectedDevice =
            "Internal server error while sending connected device notification";

        public static readonly string UnauthorizedAccessWhileSendingLocalDataPackage =
            "Unauthorized access while sending local data package";

        public static readonly string UnauthorizedAccessWhileSendingNotificationPackage =
            "Unauthorized access while sending notification package";

        /// <summary>
        /// string.Format with "notification" gives the same text as the fixed
        /// UnauthorizedAccessWhileSendingNotificationPackage field above.
        /// </summary>
        public static readonly string UnauthorizedAccessWhileSendingPackage =
            "Unauthorized access while sending {0} package";

        public static readonly string InternalServerErrorWhileSendingNotificationPackage =
            "Internal server error while sending notification package";

        public static readonly string InternalServerErrorWhileSendingPackage =
            "Internal server error while sending {0} package";

        public static readonly string UnauthorizedAccessWhileSendingMachineTitleNotification =
            "Unauthorized access while sending machine title notification";
        
        public static readonly string InternalServerErrorWhileSendingMachineTitleNotification =
            "Internal server error while sending machine title notification";

        public static readonly string UnauthorizedAccessWhileFetchingFileFromServer =
            "Unauthorized access while fetching file from server";

        /// <summary>
        /// {0} takes the details, e.g. "Internal server error occured. Details: timeout".
        /// </summary>
        public static readonly string InternalServerErrorOccured =
            "Internal server error occured. Details: {0}";

        public static readonly string UnauthorizedAccessExceptionWhileBuildingSignalRConnection =
            "Unauthorized access exception while building SignalR connection";
        
        /// <summary>
        /// Three arguments in order: launcher path, parameters, then the error message.
        /// </summary>
        public static readonly string StartProcessErrorOccured =
            "Error occured in method StartProcess. Launcher path: {0}. Parameters: {1}. Error message: {2}";
        
        /// <summary>
        /// The two literals are joined into one string at compile time.
        /// </summary>
        public static readonly string RequestContentLengthIsOverflowed =
            "Request content is too large." +
            "Please, decrease the resolution or disconnect some screens";

        public static readonly string LocationNameIsWhiteSpace = 
            "Specified Location Name is empty or consists from the only white space characters.";

        /// <summary>
        /// {0} takes the list of invalid field names.
        /// </summary>
        public static readonly string SomeFieldsOfSettingBoxAreNotValid =
            "Some fields are not valid: {0}";

        public static readonly string SomethingWentWrong =
            "Something went wrong: {0}";
        
        public static readonly string PathToFileWithRegistryValuesNull =
            "Path to the file with registry values equals null.";

        #endregion
    }
}
