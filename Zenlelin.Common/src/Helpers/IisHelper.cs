/*
 * Manages IIS application pools, sites, bindings and virtual directories by building appcmd
 * command lines and running them through cmd.exe after changing into the inetsrv folder under
 * %windir%. Each string value passes through SanitizeArgument before being placed inside double
 * quotes. The private RunProcess never reads the exit code, so callers get no signal when an
 * appcmd command fails. Sites and pools are paired by name: AddSite creates a pool named after the
 * site, and DeleteSite removes that pool after the site.
 */
using System.Diagnostics;

namespace Zenlelin.Common.Helpers
{
    public static class IisHelper
    {
        public static void AddAppPool(string appPoolName)
        {
            appPoolName = SanitizeArgument(appPoolName);
            // The pool runs as LocalSystem, and the quotes keep a name with spaces as one
            // argument.
            RunProcess(fileName: "cmd.exe", arguments: $@"/c cd %windir%\system32\inetsrv && appcmd add apppool /name:""{appPoolName}"" /processModel.identityType:LocalSystem");
        }

        public static void DeleteAppPool(string appPoolName)
        {
            appPoolName = SanitizeArgument(appPoolName);
            RunProcess(fileName: "cmd.exe", arguments: $@"/c cd %windir%\system32\inetsrv && appcmd delete apppool ""{appPoolName}""");
        }

        public static void AddSite(string siteName, string deployPath, string ip, int port)
        {
            // The pool is created first so that the applicationPool setting below names an
            // existing pool; AddAppPool sanitizes the raw name itself.
            AddAppPool(siteName);
            siteName = SanitizeArgument(siteName);
            deployPath = SanitizeArgument(deployPath);
            ip = SanitizeArgument(ip);
            // Port 8080 yields a binding ending in :8080; port is an int, so it cannot carry
            // quotes and needs no sanitizing.
            RunProcess("cmd.exe", $@"/c cd %windir%\system32\inetsrv && appcmd add site /name:""{siteName}"" /physicalPath:""{deployPath}"" " +
                $@"/bindings:""http://{ip}:{port}"" /applicationDefaults.applicationPool:""{siteName}""");
        }

        public static void StopSite(string siteName)
        {
            siteName = SanitizeArgument(siteName);
            RunProcess(fileName: "cmd.exe", arguments: $@"/c cd %windir%\system32\inetsrv && appcmd stop site ""{siteName}""");
        }

        public static void StartSite(string siteName)
        {
            siteName = SanitizeArgument(siteName);
            RunProcess(fileName: "cmd.exe", arguments: $@"/c cd %windir%\system32\inetsrv && appcmd start site ""{siteName}""");
        }

        public static void DeleteSite(string siteName)
        {
            var safeSiteName = SanitizeArgument(siteName);
            RunProcess(fileName: "cmd.exe", arguments: $@"/c cd %windir%\system32\inetsrv && appcmd delete site ""{safeSiteName}""");
            // Removes the pool that AddSite created under the site's name; the raw name is passed
            // because DeleteAppPool sanitizes it on its own.
            DeleteAppPool(siteName);
        }

        /// <summary>
        /// Updates the port for the specified IIS site.
        /// </summary>
        /// <param name="siteName">Name of the site.</param>
        /// <param name="ip">Bind ip</param>
        /// <param name="newPort">The new port number.</param>
        public static void UpdateSitePort(string siteName, string ip, int newPort)
        {
            // Any exception, such as cmd.exe failing to start, is swallowed, so the caller cannot
            // tell that the binding was left unchanged.
            try
            {
                siteName = SanitizeArgument(siteName);
                ip = SanitizeArgument(ip);
                RunProcess(fileName: "cmd.exe", arguments: $@"/c cd %windir%\system32\inetsrv && appcmd set site /site.name:""{siteName}"" " +
                    $@"/bindings:""http://{ip}:{newPort}""");
            }
            catch { }
        }

        public static void AddVirtualDirectoryForSite(string databaseName, string physicalPath)
        {
            // For databaseName "Shop" the app name becomes "Shop.Server/", the root application of
            // that site, and the folder is served under /uploads.
            var backendSiteName = SanitizeArgument($"{databaseName}.Server");
            physicalPath = SanitizeArgument(physicalPath);
                
            RunProcess(fileName: "cmd.exe",
                arguments: $@"/c cd %windir%\system32\inetsrv && appcmd add vdir /app.name:""{backendSiteName}/"" /path:""/uploads"" /physicalPath:""{physicalPath}""");
        }

        /// <summary>
        /// Removes characters that would let a value break out of its quotes or expand variables in the command line.
        /// </summary>
        private static string SanitizeArgument(string value)
        {
            // A null value stays null; for example My"Site% becomes MySite.
            return value?.Replace("\"", string.Empty).Replace("%", string.Empty);
        }

        private static void RunProcess(string fileName, string arguments, string workingDirectory = null)
        {
            var processStartInfo = new ProcessStartInfo()
            {
                FileName = fileName,
                Arguments = arguments,
                WorkingDirectory = workingDirectory,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            using (var process = Process.Start(processStartInfo))
            {
                // Stdout is read to its end, then stderr, and both texts are discarded; the call
                // returns once the child has closed its output.
                process.StandardOutput.ReadToEnd();
                process.StandardError.ReadToEnd();
            }
        }
    }
}
