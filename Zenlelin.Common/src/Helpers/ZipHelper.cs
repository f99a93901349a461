/*
 * Unpacks a zip archive into a directory, creating the directory first and silently overwriting
 * any files already there.
 */
using System;
using System.IO;
using System.IO.Compression;
using log4net;
using System.Reflection;

namespace Zenlelin.Common.Helpers
{
    public static class ZipHelper
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Does the same as TryExtractArchive but discards its result, so a caller cannot tell a
        /// failed extraction from a successful one.
        /// </summary>
        public static void ExtractArchive(string directoryToSave, string zipPath)
        {
            TryExtractArchive(directoryToSave, zipPath);
        }

        /// <summary>
        /// Extracts the archive over the directory; false when that failed.
        /// </summary>
        public static bool TryExtractArchive(string directoryToSave, string zipPath)
        {
            // Directory creation sits outside the try block, so an invalid or inaccessible target
            // throws to the caller instead of returning false.
            if (!Directory.Exists(directoryToSave))
            {
                Directory.CreateDirectory(directoryToSave);
            }

            try
            {
                // A missing or corrupt archive and any extraction error are logged and reported as
                // false.
                using (var zipFile = Ionic.Zip.ZipFile.Read(zipPath))
                {
                    zipFile.ExtractAll(directoryToSave, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
                }
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                return false;
            }
        }
    }
}
