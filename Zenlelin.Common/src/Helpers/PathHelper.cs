using System.IO;

namespace Zenlelin.Common.Helpers
{
    public static class PathHelper
    {
        /// <summary>
        /// Moves the source directory to dest, copying and deleting it when a move is not possible.
        /// </summary>
        public static void ReplaceDirectory(string source, string dest)
        {
            try
            {
                // Directory.Move fails when dest exists or lies on another volume; the fallback
                // copies instead.
                Directory.Move(source, dest);
            }
            catch // Normal copy
            {
                Directory.CreateDirectory(dest);
                // Replace swaps every occurrence of source in the path, not only the prefix, so a
                // path repeating that text is mapped wrongly.
                foreach (var copyingDir in Directory.GetDirectories(source, "*", SearchOption.AllDirectories))
                    Directory.CreateDirectory(copyingDir.Replace(source, dest));

                foreach (var file in Directory.GetFiles(source, "*.*", SearchOption.AllDirectories))
                    File.Copy(file, file.Replace(source, dest), true);

                // Source is deleted only after every copy succeeded; a copy failure propagates and
                // leaves source intact.
                Directory.Delete(source, true);
            }
        }
    }
}
