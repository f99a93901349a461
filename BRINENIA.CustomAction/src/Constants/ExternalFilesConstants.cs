/*
 * Holds the locations of the ADB, OBS remote and ffmpeg packages. The zip files are templates
 * under Monitors AnyWhere\Shared with a {0} prefix, and each package has an install folder.
 */
namespace BRINENIA.CustomAction.Constants
{
    public static class ExternalFilesConstants
    {
        public static readonly string AdbZipFileName = "{0}Monitors AnyWhere\\Shared\\platform-tools.zip";
        public static readonly string LatestAdbToolUrl = "https://downloads.example/download/ADB/platform-tools_r30.0.4-windows.zip";
        /// <summary>
        /// AdbDirectoryName is the platform-tools folder inside AdbInstallationDirectoryName. Both
        /// end in a backslash, so file names can be appended directly.
        /// </summary>
        public static readonly string AdbDirectoryName = @"C:\Apps\platform-tools_r30.0.4-windows\platform-tools\";
        public static readonly string AdbInstallationDirectoryName = @"C:\Apps\platform-tools_r30.0.4-windows\";

        public static readonly string ObsRemoteFileName = "{0}Monitors AnyWhere\\Shared\\obs-remote.zip";
        public static readonly string ObsRemoteInstallationDirectoryName = "{0}Monitors AnyWhere\\Web.Server\\Widgets\\";

        public static readonly string FfmpegZipFileName = "{0}Monitors AnyWhere\\Shared\\ffmpeg.zip";
        public static readonly string FfmpegDirectoryName = @"C:\Apps\";
        public static readonly string FfmpegInstallationDirectoryName = @"C:\Apps\ffmpeg\";
    }
}
