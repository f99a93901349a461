using System;
using System.IO;
using System.Runtime.InteropServices;

namespace AldeLix.Services
{
    public enum KnownFolder
    {
        Downloads
    }

    /// <summary>
    /// The user's shell folders that .NET names no SpecialFolder for.
    /// </summary>
    public static class KnownFolders
    {
        private static readonly Guid DownloadsFolderId = new Guid("374DE290-123F-4565-9164-39C4925E467B");

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid rfid, uint dwFlags, IntPtr hToken, out string pszPath);

        /// <summary>
        /// The folder as the shell knows it; "Downloads" in the user's profile when the shell
        /// cannot say.
        /// </summary>
        public static string GetPath(KnownFolder knownFolder)
        {
            try
            {
                if (SHGetKnownFolderPath(DownloadsFolderId, 0, IntPtr.Zero, out var path) == 0)
                {
                    return path;
                }
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
            }

            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), knownFolder.ToString());
        }
    }
}
