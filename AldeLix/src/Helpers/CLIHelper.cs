/*
 * Runs the adb executable, whose path joins two constants, with the given argument string in a
 * hidden window. ExecuteAdbCommand returns the exit code after an optional timeout. GetOutput
 * blocks until adb closes its standard output and returns that output. WaitGetOutput also returns
 * standard output, but kills adb after 40 seconds.
 */
using AldeLix.Constants;
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace AldeLix.Helpers
{
    public static class CLIHelper
    {
        /// <summary>
        /// A negative milliseconds value, the default, waits without limit. Zero or more waits that
        /// long, then kills a still-running process, whose exit code is returned.
        /// </summary>
        public static int ExecuteAdbCommand(string command, int milliseconds = -1)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }

            int exitCode = 0;
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = $"{AdbConstants.AdbFileName}{AdbConstants.AdbExeFileName}",
                Arguments = command,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardError = true,
                RedirectStandardOutput = true
            };

            using (var process = Process.Start(startInfo))
            {
                // Both redirected streams are drained asynchronously so adb cannot stall on a full
                // pipe. No handlers are attached, so the lines are discarded.
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                if (milliseconds < 0)
                {
                    process.WaitForExit();
                }
                else
                {
                    process.WaitForExit(milliseconds);
                }

                // Take care of the possible hangs of the process
                if (!process.HasExited)
                {
                    process.Kill();
                    process.WaitForExit();
                }

                // get the result code from the process
                exitCode = process.ExitCode;
            }

            return exitCode;
        }

        /// <summary>
        /// ReadToEnd blocks until adb exits or closes its output, with no timeout. Standard error
        /// is redirected but not read.
        /// </summary>
        public static string GetOutput(string command)
        {
            Process process = new Process();

            // Both streams are decoded with the code page taken from AdbConstants.
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = $"{AdbConstants.AdbFileName}{AdbConstants.AdbExeFileName}",
                Arguments = command,
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = true,
                StandardOutputEncoding = Encoding.GetEncoding(AdbConstants.OEMUnitedStatesIBMCodePage),
                StandardErrorEncoding = Encoding.GetEncoding(AdbConstants.OEMUnitedStatesIBMCodePage)
            };

            process.EnableRaisingEvents = true;
            process.StartInfo = startInfo;
            process.Start();

            return process.StandardOutput.ReadToEnd();
        }

        public static string WaitGetOutput(string command)
        {
            Process process = new Process();

            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = $"{AdbConstants.AdbFileName}{AdbConstants.AdbExeFileName}",
                Arguments = command,
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = true,
                StandardOutputEncoding = Encoding.GetEncoding(AdbConstants.OEMUnitedStatesIBMCodePage),
                StandardErrorEncoding = Encoding.GetEncoding(AdbConstants.OEMUnitedStatesIBMCodePage)
            };

            process.EnableRaisingEvents = true;
            process.StartInfo = startInfo;
            process.Start();
            // Reading starts before the wait, so output keeps draining while adb runs. Result at
            // the end blocks until the stream closes.
            var outputTask = process.StandardOutput.ReadToEndAsync();
            if(process != null && !process.HasExited)
            {
                // The wait is capped at 40000 ms, that is 40 seconds.
                process.WaitForExit(40000);
            }
            // adb still alive after the wait is killed, so its standard output closes.
            if (!process.HasExited)
            {
                process.Kill();
                process.WaitForExit();
            }
            return outputTask.Result;
        }
    }
}
