using System;
using System.IO;

namespace Zenlelin.Services.Constants
{
    /// <summary>
    /// String constants of Zenlelin services
    /// </summary>
    public static class StringConstants
    {
        /// <summary>
        /// File name of sql script in archive
        /// </summary>
        public static readonly string SqlScriptFileNameInArchive = "DataScript.sql";

        /// <summary>
        /// Export sql script file name prefix
        /// </summary>
        public static readonly string ExportSqlScriptFileNamePrefix = "ExportBackup";

        /// <summary>
        /// Export sql script file extension
        /// </summary>
        public static readonly string ExportSqlScriptFileExtension = ".sql";

        /// <summary>
        /// Reserve sql script file name
        /// </summary>
        public static readonly string ReserveSqlScriptFileName = "ReserveBackup.sql";

        /// <summary>
        /// Backups export relative folder directory
        /// </summary>
        public static readonly string BackupsExportFolderPath = "Content/SystemExportBackups/";

        /// <summary>
        /// Backups import relative folder directory
        /// </summary>
        public static readonly string BackupsImportFolderPath = "Content/SystemImportBackups/";

        /// <summary>
        /// Reserve backups relative folder directory
        /// </summary>
        public static readonly string ReserveBackupsFolderPath = "Content/ReserveDataScriptBackups/";

        /// <summary>
        /// Files folder path
        /// </summary>
        public static readonly string FilesFolderPath = "Files";

        /// <summary>
        /// Current time format
        /// </summary>
        public static readonly string CurrentTimeFormat = "MM_dd_yyyy_hh_mm_ss_tt";

        /// <summary>
        /// Zip file name prefix
        /// </summary>
        public static readonly string ZipFilenamePrefix = "Backup_";

        /// <summary>
        /// Zip archive extension
        /// </summary>
        public static readonly string ZipFileExtension = ".zip";

        /// <summary>
        /// Files directory name
        /// </summary>
        public static readonly string FilesDirectoryName = "Files";

        /// <summary>
        /// Version file name
        /// </summary>
        public static readonly string VersionFileName = "version.json";

        /// <summary>
        /// PDF file extension
        /// </summary>
        public static readonly string PdfFileExtension = ".pdf";

        /// <summary>
        /// Custom page argument for Foxit player
        /// </summary>
        public static readonly string CustomParameterPage = "/A page={0}";

        /// <summary>
        /// Name of the Foxit player
        /// </summary>
        public static readonly string FoxitLauncherName = "foxit";

        /// <summary>
        /// Pdf playlist item title pattern
        /// </summary>
        public static readonly string PdfPlaylistMonitorTitlePattern = @"-\d+$";

        /// <summary>
        /// Offline license file extension
        /// </summary>
        public static readonly string OlicFileExtension = ".olic";

        /// <summary>
        /// License file extension
        /// </summary>
        public static readonly string LicFileExtension = ".lic";

        /// <summary>
        /// Name of OSBase directory
        /// </summary>
        public static readonly string OSBaseFolderName = "OSBase";

        /// <summary>
        /// Part of path to check if cached
        /// </summary>
        public static readonly string CacheCheckerFile = Path.GetTempPath() + @"cache.txt";

        /// <summary>
        /// Adb config file url on monitor
        /// </summary>
        public static readonly string AdbConfigFileUrl = @"https://downloads.example/download/ADB/ph.spacedesk.beta_preferences.xml";

        /// <summary>
        /// Spacedesk apk file url on monitor
        /// </summary>
        public static readonly string LatestSpacedeskApkUrl = @"https://downloads.example/download/ADB/spacedesk multi monitor display extension screen_v0.9.92_apkpure.com.apk";

        /// <summary>
        /// Adb config file name
        /// </summary>
        public static readonly string AdbConfigFileName = "ph.spacedesk.beta_preferences.xml";

        /// <summary>
        /// Spacedesk apk file name
        /// </summary>
        public static readonly string SpacedeskApkFileName = "sd.apk";

        /// <summary>
        /// RenmeMex agent apk file name
        /// </summary>
        public static readonly string AgentApkFileName = "RenmeMex.apk";

        /// <summary>
        /// Latest spacedesk apk file name
        /// </summary>
        public static readonly string LatestSpacedeskApkFileName = "latest_sd.apk";

        /// <summary>
        /// Path of file to check if player is running
        /// </summary>
        public static readonly string PlayerCheckerFile = Path.GetTempPath() + @"player.txt";

        /// <summary>
        /// Full registry key to search spacedesk connectionAdapter key
        /// </summary>
        public static readonly string ConnectorsAdapter0Key = @"SOFTWARE\datronicsoft\spcdsk\ConnectorsAdapter0";

        /// <summary>
        /// AldeLix process name
        /// </summary>
        public static readonly string AldeLixProcessName = "AldeLix";

        /// <summary>
        /// Server configs file path
        /// </summary>
        public static readonly string ServerConfigsFilePath = "{0}\\Web.Server\\web.config";
    }
}
