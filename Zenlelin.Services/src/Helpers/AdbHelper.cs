/*
 * Drives Android devices by launching the adb executable as a child process, with argument strings
 * built from the AdbConstants templates. Public operations fill the IP, package or APK tokens,
 * mostly with values passed through SanitizeArgument, then hand the string to one of three
 * runners. ExecuteAdbCommand returns the exit code. WaitGetOutput returns standard output and caps
 * the wait at 40 seconds. GetOutput returns standard output with no time limit.
 * GetConnectedDevices parses the device listing, and IsDeviceConnected and EnableTcp build on it.
 * Nothing is kept between calls, and each runner call starts its own adb process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Zenlelin.Domain.Core.Enumerations;
using Zenlelin.Services.Constants;
using System.Threading;

namespace Zenlelin.Services.Helpers
{
    public static class AdbHelper
    {
        /// <summary>
        /// Returns the stop exit code only when it is -1; any other stop result, including a
        /// non-zero failure code, still leads to a start attempt, whose exit code is returned
        /// instead.
        /// </summary>
        public static int RestartApplication(string ipadress, string applicationName)
        {
            var stopResult = StopApplication(ipadress, applicationName);

            if (stopResult != -1)
            {
                stopResult = StartApplication(ipadress, applicationName);
            }

            return stopResult;
        }

        public static int StopApplication(string ipadress, string applicationName)
        {
            var command = AdbConstants.StopApplicationCommand
                .Replace(AdbConstants.IpAddressTemplate, SanitizeArgument(ipadress))
                .Replace(AdbConstants.ApplicationTemplate, SanitizeArgument(applicationName));

            return ExecuteAdbCommand(command);
        }

        public static int StartApplication(string ipadress, string applicationName)
        {
            var command = AdbConstants.StartApplicationCommand
                .Replace(AdbConstants.IpAddressTemplate, SanitizeArgument(ipadress))
                .Replace(AdbConstants.ApplicationTemplate, SanitizeArgument(applicationName));

            return ExecuteAdbCommand(command);
        }

        public static int RebootDevice(string ipadress)
        {
            var command = AdbConstants.RebootDeviceCommand
                .Replace(AdbConstants.IpAddressTemplate, SanitizeArgument(ipadress));

            // Waits at most 2000 ms for adb to exit; a process still running then is killed, and
            // the exit code of the killed process is returned instead of adb's own result.
            return ExecuteAdbCommand(command, 2000);
        }

        public static int ShutDownDevice(string ipadress)
        {
            var command = AdbConstants.ShutDownDeviceCommand
                .Replace(AdbConstants.IpAddressTemplate, SanitizeArgument(ipadress));

            return ExecuteAdbCommand(command, 2000);
        }

        public static List<string> GetConnectedDevices(bool showOnlyActive = false)
        {
            // The listing is a header line followed by one line per device, holding serial and
            // state separated by a tab; splitting on both CR and LF and dropping blank entries
            // handles Windows line endings, and Skip(1) drops the header.
            var result = GetOutput(AdbConstants.AdbDevicesCommand);

            var splittedResult = result.Split(new char[] { '\n', '\r' })
                .Where(t => !string.IsNullOrWhiteSpace(t))
                .Skip(1)
                .ToList();

            var connectedDevices = new List<string>();

            foreach (var line in splittedResult)
            {
                var column = line.Split(new char[] { '\t' });
                // With showOnlyActive, only devices whose state column is exactly offline are
                // dropped, so any other state still counts; without it, every listed device is
                // returned.
                if (!showOnlyActive || (showOnlyActive && column[1] != "offline"))
                {
                    // Keeps the part before the first colon, so a line host:port<TAB>device yields
                    // host; callers therefore compare against bare addresses without a port.
                    connectedDevices.Add(column[0].Split(new char[] { ':' })[0]);
                }
            }

            return connectedDevices;
        }

        public static bool UpdateApplication(string ipaddress, string applicationPath)
        {
            // Strips any quotes and wraps the path in one pair, so a path with spaces stays a
            // single argument; it skips SanitizeArgument, which would remove the backslashes and
            // spaces a Windows path needs. A null path becomes an empty quoted argument.
            applicationPath = "\"" + applicationPath?.Replace("\"", string.Empty) + "\"";

            var command = AdbConstants.InstallApkCommand
                .Replace(AdbConstants.IpAddressTemplate, SanitizeArgument(ipaddress))
                .Replace(AdbConstants.ApkTemplate, applicationPath);

            // The install is repeated with a 100 ms pause while the output lacks Success, up to
            // MaxAttemptsToUpdateSpacedesk extra runs; only the output of the last run decides the
            // result.
            var result = WaitGetOutput(command);
            var attempts = 0;
            while (!result.Contains(AdbConstants.SuccessTemplate) && attempts < AdbConstants.MaxAttemptsToUpdateSpacedesk)
            {
                attempts++;
                Thread.Sleep(100);
                result = WaitGetOutput(command);
            }

            return result.Contains(AdbConstants.SuccessTemplate);
        }

        public static bool IsDeviceConnected(string ipAddress)
        {
            var connectedDevices = GetConnectedDevices(true);
            // Exact string match, so the argument must be a bare address without a port, in the
            // form GetConnectedDevices returns.
            return connectedDevices.Contains(ipAddress);
        }

        public static void EnableTcp()
        {
            // Targets the first device adb lists that is not offline; when there is none, the
            // value is null and Replace with null removes the token from the command.
            var ipaddress = GetConnectedDevices(true).FirstOrDefault();

            var command = (AdbConstants.AdbEnableTcpCommand).Replace(AdbConstants.IpAddressTemplate, ipaddress);

            ExecuteAdbCommand(command);
        }

        public static void ConnectDevice(string ipadress)
        {
            var command = AdbConstants.AdbConnectCommand.Replace(AdbConstants.IpAddressTemplate, SanitizeArgument(ipadress));

            ExecuteAdbCommand(command);
        }

        public static void DisconnectDevice(string ipadress)
        {
            var command = AdbConstants.AdbDisconnectCommand.Replace(AdbConstants.IpAddressTemplate, SanitizeArgument(ipadress));

            ExecuteAdbCommand(command);
        }

        public static DeviceState GetPowerState(string ipadress)
        {
            var command = AdbConstants.AdbCheckPowerStateCommand.Replace(AdbConstants.IpAddressTemplate, SanitizeArgument(ipadress));
            var result = GetOutput(command);
            // Any occurrence of true in the output counts as on; empty output, as from a failed
            // adb call, reads as TurnOff.
            return result.Contains("true") ? DeviceState.TurnOn : DeviceState.TurnOff;
        }

        public static void SetSleepState(string ipadress)
        {
            var command = AdbConstants.AdbSleepCommand.Replace(AdbConstants.IpAddressTemplate, SanitizeArgument(ipadress));

            ExecuteAdbCommand(command);
        }

        public static void SetWakeUpState(string ipadress)
        {
            var command = AdbConstants.AdbWakeUpCommand.Replace(AdbConstants.IpAddressTemplate, SanitizeArgument(ipadress));
            ExecuteAdbCommand(command);
        }

        private static string SanitizeArgument(string value)
        {
            // Keeps only letters, digits, dot, colon, underscore and hyphen, which covers
            // address:port serials and package names; spaces, quotes and shell characters are
            // dropped, e.g. host; reboot becomes hostreboot. Null passes through, and Replace then
            // removes the token.
            return value == null
                ? null
                : new string(value.Where(c => char.IsLetterOrDigit(c) || c == '.' || c == ':' || c == '_' || c == '-').ToArray());
        }

        private static string WaitGetOutput(string command)
        {
            var process = new Process();
            var processinfo = new ProcessStartInfo()
            {
                FileName = AdbConstants.AdbFileName + AdbConstants.AdbExeFileName,
                Arguments = command,
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = true,
                StandardOutputEncoding = System.Text.Encoding.GetEncoding(AdbConstants.OEMUnitedStatesIBMCodePage),
                StandardErrorEncoding = System.Text.Encoding.GetEncoding(AdbConstants.OEMUnitedStatesIBMCodePage)
            };
            process.EnableRaisingEvents = true;
            process.StartInfo = processinfo;

            process.Start();

            // Reading starts before the wait, so adb cannot block on a full output pipe while this
            // thread waits for it to exit.
            var outputTask = process.StandardOutput.ReadToEndAsync();

            if (process != null && !process.HasExited)
            {
                // Waits at most 40 seconds.
                process.WaitForExit(40000);
            }

            // A process still running after the wait is killed; the pending read then ends when
            // the pipe closes, and Result returns whatever was read.
            if (!process.HasExited)
            {
                process.Kill();
                process.WaitForExit();
            }

            return outputTask.Result;
        }

        /// <summary>
        /// A negative milliseconds value waits with no limit; otherwise adb is killed if it
        /// outlives the wait.
        /// </summary>
        private static int ExecuteAdbCommand(string command, int milliseconds = -1)
        {
            var value = 0;

            using (var process = Process.Start(new ProcessStartInfo()
            {
                FileName = AdbConstants.AdbFileName + AdbConstants.AdbExeFileName,
                Arguments = command,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardError = true,
                RedirectStandardOutput = true
            }))
            {
                // Both streams are drained asynchronously so adb cannot stall on a full pipe; no
                // handlers are attached, so the text is discarded.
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

                if (!process.HasExited)
                {
                    process.Kill();
                    process.WaitForExit();
                }

                // ExitCode is read only after the process has exited or been killed, which reading
                // it requires.
                value = process.ExitCode;
            }

            return value;
        }

        /// <summary>
        /// ReadToEnd returns once adb closes its output, normally when it exits; unlike
        /// WaitGetOutput there is no timeout and no kill.
        /// </summary>
        private static string GetOutput(string command)
        {
            var process = new Process();
            var processinfo = new ProcessStartInfo()
            {
                FileName = AdbConstants.AdbFileName + AdbConstants.AdbExeFileName,
                Arguments = command,
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = true,
                StandardOutputEncoding = System.Text.Encoding.GetEncoding(AdbConstants.OEMUnitedStatesIBMCodePage),
                StandardErrorEncoding = System.Text.Encoding.GetEncoding(AdbConstants.OEMUnitedStatesIBMCodePage)
            };
            process.EnableRaisingEvents = true;
            process.StartInfo = processinfo;

            process.Start();
            return process.StandardOutput.ReadToEnd();
        }
    }
}
