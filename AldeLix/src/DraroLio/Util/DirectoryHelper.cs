using System;
using System.IO;
using Zenlelin.Domain.Core.Constants.Desktop;

namespace AldeLix.DraroLio.Util
{
    /// <summary>
    /// Where the agent keeps the files its playlists play.
    /// </summary>
    public static class DirectoryHelper
    {
        public static string GetPlaylistDataFilesPath()
        {
            return Path.Combine(
                Environment.GetFolderPath(DesktopConstants.ApplicationAllowedPath),
                DesktopConstants.BravavanFolderName,
                DesktopConstants.AppFilesFolder,
                DesktopConstants.AppPlaylistFilesFolder);
        }

        /// <summary>
        /// Creates the folder when it is missing.
        /// </summary>
        public static void EnsurePath(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }
    }
}
