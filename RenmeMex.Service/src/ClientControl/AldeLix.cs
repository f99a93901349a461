using System;
using System.Diagnostics;
using System.Linq;
using Microsoft.Win32;
using RenmeMex.Service.AutoShutdown;
using RenmeMex.Service.Helpers;

namespace RenmeMex.Service.ClientControl
{
    /// <summary>
    /// Starts and stops the agent.
    /// </summary>
    internal static class AldeLix
    {
        /// <summary>
        /// Whether an agent process is running.
        /// </summary>
        public static bool IsClientProcessRunning => Process.GetProcessesByName(StaticData.AldeLixProcessName).Any();

        /// <summary>
        /// Starts the agent as the logged-on user.
        /// </summary>
        public static void Run()
        {
            var clientPath = GetClientPath();
            try
            {
                RunProcessHelper.ExecuteAppAsLoggedOnUser(clientPath);
            }
            catch (Exception ex)
            {
                global::AldeLix.Service.Service.EventLogger.WriteEntry($"{StaticData.ClientName} could not be started from {clientPath}: {ex.Message}", EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Stops the running agent and starts it again.
        /// </summary>
        public static void Restart()
        {
            Stop();
            Run();
        }

        /// <summary>
        /// Stops the running agent.
        /// </summary>
        public static void Stop()
        {
            foreach (var process in Process.GetProcessesByName(StaticData.AldeLixProcessName))
            {
                try
                {
                    process.Kill();
                    process.WaitForExit();
                }
                catch (Exception ex)
                {
                    global::AldeLix.Service.Service.EventLogger.WriteEntry($"{StaticData.ClientName} could not be stopped: {ex.Message}", EventLogEntryType.Warning);
                }
            }
        }

        /// <summary>
        /// Gets the agent's path from the registry, else the agent's place beside this service.
        /// </summary>
        private static string GetClientPath()
        {
            using (var clientKey = Registry.LocalMachine.OpenSubKey(StaticData.ClientRegistryKey))
            {
                return clientKey?.GetValue(StaticData.ClientPathRegistryValueName) as string
                       ?? ComputerState.GetApplicationPath() + StaticData.ClientExePath;
            }
        }
    }
}
