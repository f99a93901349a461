/*
 * Collects user-facing error texts for the service layer in one static class, so code that throws
 * and code that shows these messages share one source. Several entries are composite format
 * strings whose numbered placeholders callers fill with string.Format. The argument count and
 * order must match the placeholders, or formatting throws a FormatException. The entries are
 * static readonly fields, not const, so they are set at type initialization and cannot appear
 * where a compile-time constant is required, such as attribute arguments or case labels.
 */
namespace Zenlelin.Services.Constants
{
    using System;
    using System.IO;

    public static class ExceptionMessages
    {
        public static readonly string PasswordCannotBeNull = "Password can't be empty!";
        public static readonly string IncorrectPasswordLength = "Password should consist of 8 symbols!";
        public static readonly string NotExpectedFilesCount = "The request should contain only one attached backup file!";
        public static readonly string NotExpectedOSBaseLicenseFileCount = "The request should contain only one attached OSBase license file!";
        public static readonly string VersionFileWasNotFound = "Version file was not found in the backup archive";
        public static readonly string WrongPassword = "Password is not correct!";
        /// <summary>
        /// Two placeholders for the two ends of a range, e.g. string.Format with 1.2 and 1.5 gives
        /// Your server maintains 1.2 - 1.5 versions.; MachineVersion is the one-value form.
        /// </summary>
        public static readonly string MachineVersions = "Your server maintains {0} - {1} versions.";
        public static readonly string MachineVersion = "Your server maintains only {0} version.";
        /// <summary>
        /// Same two-placeholder range layout as MachineVersions, with BackupVersion as its
        /// single-value form.
        /// </summary>
        public static readonly string BackupVersions = "Your backup can be stored on {0} - {1} versions.";
        public static readonly string BackupVersion = "Your backup can be stored on {0} version.";
        /// <summary>
        /// Built by concatenation when the class initializes, so the line breaks match the host;
        /// {0} and {1} each land on a line of their own, which lets callers pass two whole
        /// sentences, for example a formatted server text and a formatted backup text.
        /// </summary>
        public static readonly string DatabaseVersionsAreNotCompatible = "Your server database is not compatible with the backup database." + Environment.NewLine + "{0}" +Environment.NewLine+"{1}" ;
        /// <summary>
        /// Reads StringConstants.VersionFileName during this class's initialization, so that value
        /// is fixed into the message text once.
        /// </summary>
        public static readonly string CannotCheckVersionsCompatibility = "Cannot check versions compatibility. Error comparing versions. Please check you " + StringConstants.VersionFileName;
        public static readonly string CurrentVersionParseError = "Error when getting server versions. Unable to parse server current version.";
        public static readonly string LastVersionWithoutDatabaseChangesParseError = "Error when getting server versions. Unable to parse server last version without database changes.";
        /// <summary>
        /// {0} is the uploaded extension and {1} the expected one, e.g. .txt and .zip give You
        /// tried to upload file with '.txt' extension. Expected extension is '.zip'.
        /// </summary>
        public static readonly string IncorrectFileExtension = "You tried to upload file with '{0}' extension. Expected extension is '{1}'";
        public static readonly string FoxitLauncherNotFound = "Cannot find Foxit Reader launcher.";
        public static readonly string FileNotFound = "File was not found.";
        public static readonly string PdfPlaylistContainTwoTypesOfContent = "Cannot create pdf playlist with local file and uploaded file. You should choose only one type of content.";
        public static readonly string PdfPlaylistWithLocalFileDoesNotContainPhysicalAddress = "Cannot create pdf playlist with local file without MAC address.";
        public static readonly string PdfPlaylistWasNotFound = "Pdf playlist was not found.";
        public static readonly string FileUsedByAnotherProcess = "File with the path {0} is occupied by another process.";
        /// <summary>
        /// Three placeholders: user id, then the two parts of the monitor key, shown joined by a
        /// colon; NoPermissionToTheScreen is the form with a single key part.
        /// </summary>
        public static readonly string NoPermissionToTheScreenWithPhysicalAddress = "User with id {0} attempts to manage monitor with key {1}:{2}, but has no permission";
        public static readonly string NoPermissionToTheScreen = "User with id {0} attempts to manage monitor with key {1}, but has no permission";
        public static readonly string MonitorsNotFound = "Monitor(s) was not found";
        public static readonly string MachineIsNotActive = "The machine is currently unavailable. Try to re-connect desktop agent.";
        public static readonly string RemovingRegistryKeyError = "Error during removing registry keys";
        public static readonly string ApplicationTablesMissing = "The application has no tables.";
        /// <summary>
        /// {0} receives the text of the statement that was rejected.
        /// </summary>
        public static readonly string ApplicationTableInvalid = "'{0}' is not a CREATE TABLE statement with columns.";
        public static readonly string ApplicationFrontEndArchiveNotFound = "The front-end archive of the application was not found.";
        public static readonly string ApplicationAlreadyExists = "Application {0} already exists.";
        public static readonly string ApplicationNotFound = "Application with id {0} was not found.";
    }
}
