namespace Zenlelin.Common.Domain.Constants
{
    /// <summary>
    /// Fixed names and paths. FfmpegInstallationDirectoryName ends with a backslash, so file names
    /// can be appended straight to it.
    /// </summary>
    public class CommonConstants
    {
        public static readonly string IEExecutionAppName = "iexplore.exe";

        public static readonly string HttpsUriSchema = "HTTPS";

        public static readonly string HttpUriSchema = "HTTP";

        public static readonly string RenmeMexWebSiteHost = "product-site.example";

        /// <summary>
        /// Built from RenmeMexWebSiteHost when the type initializes, so changing the host also changes
        /// this URL.
        /// </summary>
        public static readonly string RenmeMexWebSiteUrl = $"https://{RenmeMexWebSiteHost}";

        public static readonly string FfmpegFilePath = @"C:\Apps\ffmpeg\ffmpeg.exe";

        public static readonly string FfmpegInstallationDirectoryName = @"C:\Apps\ffmpeg\";

        /// <summary>
        /// Relative, with no drive letter, so it resolves against a base path the caller chooses.
        /// </summary>
        public static readonly string FfmpegZipFilePath = @"\Shared\ffmpeg.zip";
    }
}
