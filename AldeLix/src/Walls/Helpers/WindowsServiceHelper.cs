/*
 * Restarts Windows services and kills processes. RestartService stops a service and then starts it
 * within a single time budget that both waits share. It retries the start once if the service is
 * neither running nor starting, and throws if that retry fails. The budget comes from
 * GetServiceTimeout, which adds a per-screen amount for the DdmgrServiceName service.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using AldeLix.Walls.Constants;

namespace AldeLix.Walls.Helpers
{
    public static class WindowsServiceHelper
    {
        public static void RestartService(string serviceName)
        {
            var service = new ServiceController(serviceName);
            // The start time is recorded so the time spent stopping can be subtracted from the
            // budget for starting.
            var millisec1 = Environment.TickCount;
            var timeout = GetServiceTimeout(serviceName);

            try
            {
                // Any exception from stopping or waiting for the stop is swallowed, so the method
                // always goes on to start the service.
                service.Stop();
                service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
            }
            catch (Exception)
            {

            }

            var millisec2 = Environment.TickCount;
            // For example, with a 30000 ms budget and 4000 ms spent stopping, the start waits up
            // to 26000 ms.
            timeout = TimeSpan.FromMilliseconds(timeout.TotalMilliseconds - (millisec2 - millisec1));

            service.Start();
            service.WaitForStatus(ServiceControllerStatus.Running, timeout);

            if (serviceName == ValueConstants.SpacedeskServiceName)
            {
                // Only the service named by SpacedeskServiceName gets this extra pause before its
                // status is checked.
                Thread.Sleep(ValueConstants.DelayAfterServiceRestart);
            }

            // A service still in StartPending is left alone. Only other states trigger the second
            // Start and the final check.
            if (!service.Status.Equals(ServiceControllerStatus.Running) && !service.Status.Equals(ServiceControllerStatus.StartPending))
            {
                service.Start();

                service.WaitForStatus(ServiceControllerStatus.Running, timeout);

                if (!service.Status.Equals(ServiceControllerStatus.Running))
                {
                    throw new Exception("Failed to start " + serviceName);
                }
            }
        }

        /// <summary>
        /// Does nothing for a null or empty name. Only the first process found with that name is
        /// killed, and nothing happens if none is running.
        /// </summary>
        public static void StopProcess(string processName)
        {
            if (!string.IsNullOrEmpty(processName))
            {
                var pro = Process.GetProcessesByName(processName).FirstOrDefault();

                pro?.Kill();
            }
        }

        private static TimeSpan GetServiceTimeout(string serviceName)
        {
            if (serviceName == ValueConstants.DdmgrServiceName)
            {
                // The budget grows with the number of screens, and MinMonitorsCount is used when
                // ScreensList is null. For example, three screens give TimeoutMilliseconds plus
                // three times OSBASERestartDeviceTime.
                var millisec = ValueConstants.TimeoutMilliseconds + ((USBWallScreensHelper.ScreensList?.Count ?? ValueConstants.MinMonitorsCount) * ValueConstants.OSBASERestartDeviceTime);

                return TimeSpan.FromMilliseconds(millisec);
            }

            return TimeSpan.FromMilliseconds(ValueConstants.TimeoutMilliseconds);
        }
    }
}
