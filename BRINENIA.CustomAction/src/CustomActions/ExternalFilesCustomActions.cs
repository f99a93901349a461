/*
 * Install-time actions that put the ADB tool and FFmpeg files in place by extracting zip archives
 * and overwriting existing files. ADB comes either from a download or from a zip in the install
 * folder; FFmpeg comes only from the install folder. Each action creates its working directory
 * first, logs any download or extraction error, and returns Success. A missing or broken archive
 * therefore never fails the install.
 */
using System;
using System.IO;
using System.Net;
using Ionic.Zip;
using Microsoft.Deployment.WindowsInstaller;
using BRINENIA.CustomAction.Constants;

namespace BRINENIA.CustomAction.CustomActions
{
    public static class ExternalFilesCustomActions
    {
        [CustomAction]
        public static ActionResult InstallAdbTool (Session session)
        {
            session.Log("Installing Adb Tool");

            // This directory is not built from INSTALL_FOLDER but is a fixed path from the
            // constants, and creating it happens outside the try block.
            if (!Directory.Exists(ExternalFilesConstants.AdbDirectoryName))
            {
                Directory.CreateDirectory(ExternalFilesConstants.AdbDirectoryName);
            }

            try
            {
                // These are process-wide settings, and they force TLS 1.2 for the download.
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                using (var client = new WebClient())
                {
                    client.Headers.Add("Accept: text/html, application/xhtml+xml, */*");
                    client.Headers.Add("User-Agent: Mozilla/5.0 (compatible; MSIE 9.0; Windows NT 6.1; WOW64; Trident/5.0)");
                    // The zip path is built by plain concatenation, so AdbDirectoryName must end
                    // with a path separator.
                    client.DownloadFile(new Uri(ExternalFilesConstants.LatestAdbToolUrl), ExternalFilesConstants.AdbDirectoryName + "adb.zip");
                }
                // Unzipping the binaries for Adb Tool to AdbTool folder
                using (ZipFile zip = ZipFile.Read(ExternalFilesConstants.AdbDirectoryName + "adb.zip"))
                {
                    // Extracts into AdbInstallationDirectoryName rather than the download
                    // directory, and the downloaded zip stays on disk.
                    zip.ExtractAll(ExternalFilesConstants.AdbInstallationDirectoryName, ExtractExistingFileAction.OverwriteSilently);
                }
            }
            catch (Exception ex)
            {
                session.Log("Adb Tool installation error: " + ex.Message);
            }

            return ActionResult.Success;
        }

        [CustomAction]
        public static ActionResult ExtractAdbZip(Session session)
        {
            var installFolder = session["INSTALL_FOLDER"];
            session.Log("Extract Adb Tool");

            if (!Directory.Exists(ExternalFilesConstants.AdbDirectoryName))
            {
                Directory.CreateDirectory(ExternalFilesConstants.AdbDirectoryName);
            }

            try
            {
                // The zip is read from the install folder path template, not from the directory
                // created above. A missing or unreadable zip is only logged.
                using (ZipFile zip = ZipFile.Read(string.Format(ExternalFilesConstants.AdbZipFileName, installFolder)))
                {
                    zip.ExtractAll(ExternalFilesConstants.AdbInstallationDirectoryName, ExtractExistingFileAction.OverwriteSilently);
                }
            }
            catch (Exception ex)
            {
                session.Log("Adb Tool extraction error: " + ex.Message);
            }

            return ActionResult.Success;
        }

        [CustomAction]
        public static ActionResult ExtractFfmpegZip (Session session)
        {
            var installFolder = session["INSTALL_FOLDER"];
            session.Log("Extract FFMPEG file");

            // If FFMPEG directory doesn't exist, we create it
            if (!Directory.Exists(ExternalFilesConstants.FfmpegDirectoryName))
            {
                Directory.CreateDirectory(ExternalFilesConstants.FfmpegDirectoryName);
            }

            try
            {
                // Unzipping the FFmpeg files to FFMPEG folder
                using (ZipFile zip = ZipFile.Read(string.Format(ExternalFilesConstants.FfmpegZipFileName, installFolder)))
                {
                    // Existing FFmpeg files in the target directory are replaced without
                    // prompting.
                    zip.ExtractAll(ExternalFilesConstants.FfmpegInstallationDirectoryName, ExtractExistingFileAction.OverwriteSilently);
                }
            }
            catch (Exception ex)
            {
                session.Log("FFMEG file extraction error: " + ex.Message);
            }

            return ActionResult.Success;
        }
    }
}
