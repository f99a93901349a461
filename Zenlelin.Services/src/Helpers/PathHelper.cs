/*
 * Builds folder paths under the application's base directory.
 */
namespace Zenlelin.Services.Helpers
{
    using System;
    using System.IO;

    using Zenlelin.Services.Constants;

    public static class PathHelper
    {
        public static string GetPathToFilesFolder()
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, StringConstants.FilesFolderPath);
        }

        public static string GetPathToOSBaseFolder()
        {
            // The OS base folder sits inside the files folder, so both move together if
            // FilesFolderPath changes.
            return Path.Combine(GetPathToFilesFolder(), StringConstants.OSBaseFolderName);
        }
    }
}
