/*
 * Collects the user-facing texts that web code uses to report a failed check, a missing record or
 * a refused action. Every member but one is a static readonly string, read at run time from this
 * class. Several entries carry a {0} placeholder and need one format argument; the rest are
 * complete sentences. Some texts repeat, word for word, elsewhere in this class or in the device
 * response constants, so changing one copy leaves the other as it was.
 */
namespace Zenlelin.Domain.Core.Constants.Web
{
    public static class ExceptionMessagesWebConstants
    {
        public static readonly string UserNotFound = "User not found";

        public static readonly string ApiTokenNotFound = "Api token not found";

        /// <summary>
        /// These four refusal texts only name the refusal; which company, creator or role check
        /// raises each one is decided by the code that uses them.
        /// </summary>
        public static readonly string UserNotAllowedToEditProfilesFromDifferentCompany = "User is not allowed to edit profiles from different company";

        public static readonly string CategoryManagerNotAllowedToManageOwnProfile = "User is not allowed to manage own profile";

        public static readonly string CategoryManagerNotAllowedToManageProfilesFromOtherCreator = "User is not allowed to manage profiles created by other users";

        public static readonly string CategoryManagerNotAllowedToSetAdminRole = "User is not allowed to set 'Admin' role for other users";

        public static readonly string AccountStatusAlreadyChanged = "Account status already changed";

        public static readonly string NoAccessToEditProfile = "You have no access to edit this profile";

        public static readonly string NotAllowedDeletingYourOwnAccount = "Deleting your own account is not allowed";

        public static readonly string UserNotAllowedToDeleteAccountsFromDifferentCompany = "User is not allowed to delete accounts from different company";

        /// <summary>
        /// One of several texts about local playlists and access to a machine or location; they
        /// differ only in wording and are separate fields.
        /// </summary>
        public static readonly string UserHasNoPermissionToMachineOfOneOrMoreLocalPlaylists = "The user has no permission to the machine of one or more local playlists";

        public static readonly string NotSpecifiedUser = "User not specified";

        public static readonly string NotSpecifiedPhysicalAddress = "PhysicalAddress not specified";

        public static readonly string NoPermissionToDeleteThisUser = "You have no permission to delete this user";

        /// <summary>
        /// The wording nearly matches YouHaveNotPermissionToAccessMachine below; the two are
        /// separate fields, so callers pick one or the other.
        /// </summary>
        public static readonly string NoPermissionAccessThisMachine = "You have no permission to access this machine";

        public static readonly string NoAccessToPlaylist = "You have no access to this playlist";

        public static readonly string NoAccessToCategory = "You have no access to this category";

        /// <summary>
        /// NoAccessToUserApiToken below holds the same sentence with API in capitals.
        /// </summary>
        public static readonly string NoAccessToApiToken = "You have no access to this api token";

        public static readonly string PlaylistNotFound = "Requested playlist is not found";

        public static readonly string MonitorNotFound = "Requested monitor is not found";

        public static readonly string NoAccessToScreen = "You have no access to this screen";

        public static readonly string NoAccessToMonitorTag = "You have no access to this monitor tag";

        public static readonly string StartLocalPlaylistOnWrongLocation = "Attempt to start local playlist on wrong location";

        public static readonly string PlaylistIsLocalAndUserNotHaveAccessToTargetMachine = "This playlist is local and the user does not have access to its target machine";

        public static readonly string OneOrMoreUserNotHaveAccessToLocationOfPlaylist = "One or more users has no access to the location of the playlist";

        public static readonly string UnexpectedScheduleType = "Unexpected schedule type";

        /// <summary>
        /// The second sentence offers a likely cause to the reader; the text itself does not tell a
        /// missing user apart from an unauthenticated request.
        /// </summary>
        public static readonly string NotPresentUserInfoInHttpRequest = "User info is not present in http request. Probably user is not authenticated";

        public static readonly string UnknownCompany = "User`s company is unknown";

        public static readonly string EmailSendingEndedWithError = "Email sending ended with error";

        /// <summary>
        /// This is the only const in the class: code that reads it keeps the value it was built
        /// with and must be rebuilt to see a change, and it can appear in attribute arguments and
        /// switch cases where the static readonly fields cannot. Its text equals the device
        /// response FileNotDownloaded.
        /// </summary>
        public const string FileNotDownloaded = "File was not downloaded";
        
        public static readonly string AuthenticationExpired = "Authentication expired";

        /// <summary>
        /// This text and ApiKeyRevoked tell the reader they were disconnected; the strings
        /// themselves end no connection.
        /// </summary>
        public static readonly string AccountChanged = "Your account changed. You disconnected from the server";

        public static readonly string ApiKeyRevoked = "Your Api key was revoked. You disconnected from the server";

        public static readonly string YouHaveNotPermissionToPerformAction = "You have not permission to perform this action";

        public static readonly string YouHaveNotPermissionToAccessMachine = "You have not permission to access this machine";

        public static readonly string CertificateDoesNotExists = "Certificate does not exists to perform this action";

        public static readonly string CertificateIsNotValidToPerformThisAction = "Certificate is not valid to perform this action";

        public static readonly string ClientInstallationNotFound = "The Client installation file was not found on the server.";

        public static readonly string ApkInstallationNotFound = "The APK file was not found on the server.";

        public static readonly string LicenseKeyMachineLimitReached = "The limit on the number of activated machines has been reached.";

        public static readonly string AttachedSeveralActivationLicenseFile = "You should attach just one license activation file.";

        /// <summary>
        /// The {0} placeholder takes the file path; formatting with no argument makes string.Format
        /// throw a FormatException.
        /// </summary>
        public static readonly string FileNotFoundMessage = "The file was not found. Probably path to the file is incorrect. Path to the file: {0}";

        /// <summary>
        /// {0} takes the preset identifier, which the Preset entity holds as a string.
        /// </summary>
        public static readonly string PresetNotFound = "Preset with id: {0} was not found.";
        
        public static readonly string ArchiveDoesNotContainScript = "The backup archive does not contain sql script file!";

        public static readonly string ErrorWhileExecutingScript = "Error while trying to execute script from the backup";

        public static readonly string ScriptWasDeletedInfo = "Old script file was deleted from import folder.";

        public static readonly string FileIsUsedByAnotherProcess = "The file that should be deleted is used by another process";

        /// <summary>
        /// {0} takes the locked file's name; FileIsUsedByAnotherProcess above is the variant with
        /// no placeholder.
        /// </summary>
        public static readonly string UnableToDeleteFile = "Unable to delete the file. The file {0} is used by another process.";

        public static readonly string WrongOldPassword = "You don't have access to change this account! Old password did not match!";

        public static readonly string WrongCurrentPassword = "You don't have access to change roles of this account! Current password did not match!";

        public static readonly string PasswordsShouldNotMatch = "New password should not match old password";

        /// <summary>
        /// The text names a null collection as the cause, so it describes only that case and not an
        /// empty collection.
        /// </summary>
        public static readonly string UnableToResetImageResolution = "Unable to reset the resolution of the monitor's image. Collection is null.";

        public static readonly string FeatureNotAllowed = "This feature isn't allowed by your license.";

        public static readonly string DeletionOfActiveMachinesNotAllowed = "Deletion of active machines is not allowed.";

        /// <summary>
        /// The two extensions appear here only as text, so a change to the accepted extensions
        /// needs this wording changed by hand.
        /// </summary>
        public static readonly string InvalidActivationLicenseFileExtension = "Invalid license file. Please use license file with '.lic' or '.olic' extension.";

        public static readonly string ChangingRotationModeNotAllowed = "Changing rotation mode is not allowed for non-Android devices.";

        /// <summary>
        /// The 300MB figure is only part of the text; this class holds no numeric limit that
        /// follows it.
        /// </summary>
        public static readonly string UnsupportedPlaylistItemFileSize = "Playlist can't be assigned as it contains files bigger than 300MB";

        public static readonly string NoAccessToUserApiToken = "You have no access to this API Token";

        /// <summary>
        /// Same text as the device response InvalidCommand, kept as a separate field.
        /// </summary>
        public static readonly string InvalidCommand = "Invalid command";
    }
}
