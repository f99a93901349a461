using System.Diagnostics;
using System.Text;

namespace BRINENIA.Utilities.Extensions
{
    public static class WindowConsoleExtension
    {
        /// <summary>
        /// Runs a console program without a window and captures its standard output. Returns false
        /// when it has not exited within the timeout; it is then left to finish, exitCode is -1 and
        /// output holds what it printed so far.
        /// </summary>
        public static bool CaptureConsoleAppOutput(string exeName, string argsLine, int timeoutMSeconds, out int exitCode, out string output)
        {
            var outputBuilder = new StringBuilder();

            using (var process = new Process())
            {
                process.StartInfo = new ProcessStartInfo
                {
                    FileName = exeName,
                    Arguments = argsLine,
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
                process.OutputDataReceived += (sender, e) =>
                {
                    if (e.Data != null)
                    {
                        lock (outputBuilder)
                        {
                            outputBuilder.AppendLine(e.Data);
                        }
                    }
                };

                process.Start();
                process.BeginOutputReadLine();

                var hasExited = process.WaitForExit(timeoutMSeconds);
                if (hasExited)
                {
                    // The parameterless wait returns only once the redirected output is drained.
                    process.WaitForExit();
                }
                else
                {
                    process.CancelOutputRead();
                }

                exitCode = hasExited ? process.ExitCode : -1;
                lock (outputBuilder)
                {
                    output = outputBuilder.ToString();
                }

                return hasExited;
            }
        }
    }
}
