using System.Diagnostics;

namespace Zenlelin.Common.Helpers
{
    public static class CmdHelper
    {
        /// <summary>
        /// Runs process and returns its standard error output
        /// </summary>
        public static string RunProcessReturnErrorIfNotSuccess(string fileName, string arguments, string workingDirectory = null)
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

            string standardError = string.Empty;
            // Disposing the process does not kill it; ReadToEnd reaching end of both streams is
            // what waits for it here.
            using (var process = Process.Start(processStartInfo))
            {
                // Both streams are redirected, so stderr is read in the background while stdout is
                // drained; leaving either unread lets a full pipe block the child and hang the reads.
                var standardErrorTask = process.StandardError.ReadToEndAsync();
                process.StandardOutput.ReadToEnd();
                // Empty string means the process wrote nothing to stderr; the exit code is never
                // checked, so a failing process that stays silent also returns empty.
                standardError = standardErrorTask.Result;
            }

            return standardError;
        }


        /// <summary>
        /// Runs process without caring about errors
        /// </summary>
        public static void RunProcess(string fileName, string arguments, string workingDirectory = null)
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
                // Output is read and discarded only so the redirected pipes cannot fill and stall
                // the child process; stderr is read in the background while stdout is drained.
                var standardErrorTask = process.StandardError.ReadToEndAsync();
                process.StandardOutput.ReadToEnd();
                standardErrorTask.Wait();
            }
        }
    }
}
