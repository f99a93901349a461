/*
 * Finds the application root by walking up from the app's base directory to the first folder whose
 * path ends with either of two names.
 */
using System;
using System.IO;

namespace Zenlelin.Common.Helpers
{
    public static class ProjectDirectoryHelper
    {
        public static string GetApplicationPath()
        {
            return GetRootDirectoryPath(AppContext.BaseDirectory);
        }

        // Warning: We can't use CurrentDirectory because it is not changed by debugging
        private static string GetRootDirectoryPath(string path)
        {
            // Past the drive root GetParent gives null, and EndsWith then throws.
            while (!path.EndsWith("Monitors AnyWhere", StringComparison.OrdinalIgnoreCase) &&
                !path.EndsWith("Gateway", StringComparison.OrdinalIgnoreCase))
                path = Directory.GetParent(path)?.FullName;

            return path;
        }
    }
}
