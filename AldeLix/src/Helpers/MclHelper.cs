/*
 * Helpers for the browser launcher. One turns an object into a single quoted JSON argument. The
 * other searches running launcher processes for the window belonging to a screen, then records
 * that process and its window handle on the caller's ApplicationInfo. The search retries with a
 * sleep between misses and logs each attempt.
 */
using Zenlelin.Domain.Core.Constants.Desktop;
using AldeLix.DraroLio.Info_classes;
using AldeLix.DraroLio.ScreenManager;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using log4net;
using Zenlelin.Domain.Core.Constants;
using System.ComponentModel;


namespace AldeLix.Helpers
{
    public static class MclHelper
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static string FormJsonArguments(object data)
        {
            // The object is serialized without indentation, each quote is doubled and the whole is
            // wrapped in quotes. So {"a":1} becomes "{""a"":1}" and is passed as one argument.
            var actionJson = $"\"{Newtonsoft.Json.JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.None).Replace("\"", "\"\"")}\"";

            return actionJson;
        }

        /// <summary>
        /// Polls ZENLELINChromeLauncher processes for a window whose text contains screenId. It makes up
        /// to MaxLoopCountForFixBrowserProcess attempts and sleeps between misses.
        /// </summary>
        public static void FixChromeLauncherProcess(ref ApplicationInfo currentApplicationInfo, string screenId)
        {
            log.Info("FixChromeLauncherProcess called for screen: " + screenId);

            if (currentApplicationInfo == null)
            {
                log.Info("Application info for screen " + screenId + " is null.");
                return;
            }
            try
            {
                int loopCounter = 0;
                // The default pair has a null value and an IntPtr.Zero key, which is the loop's
                // not-found state. FirstOrDefault returns the same default when nothing matches.
                var necessaryWindow = new KeyValuePair<IntPtr, string>();

                // A window counts as found only with both a non-null title and a non-zero handle.
                while ((necessaryWindow.Value == null || necessaryWindow.Key == IntPtr.Zero)
                    && loopCounter < DesktopConstants.MaxLoopCountForFixBrowserProcess)
                {
                    loopCounter++;
                    var openWindows = new Dictionary<IntPtr, string>();

                    try
                    {
                        var allProcesses = System.Diagnostics.Process.GetProcessesByName("ZENLELINChromeLauncher");
                        foreach (var proc in allProcesses)
                        {
                            openWindows = ScreenManager.GetOpenWindowsFromPID(proc.Id);
                            // Matching is a case-sensitive substring test on the window text, and
                            // the first match across processes wins.
                            necessaryWindow = openWindows.FirstOrDefault(window => window.Value.Contains(screenId));
                            if (necessaryWindow.Value != null)
                            {
                                currentApplicationInfo.proc = proc;
                                currentApplicationInfo.PID = proc.Id;
                                currentApplicationInfo.PName = proc.ProcessName;
                                break;
                            }
                        }
                        if (necessaryWindow.Value == null || necessaryWindow.Key == IntPtr.Zero)
                        {
                            // The sleep sits inside the try, so an attempt that throws goes
                            // straight to the next one without waiting.
                            System.Threading.Thread.Sleep(DesktopConstants.LoopDelayToFixBrowserProcess);
                        }
                    }
                    catch (Win32Exception e)
                    {
                        log.Error($"Chrome Launcher issue Error: Win32Exception. loopCounter: {loopCounter}, and Access is denied");
                        log.Error($"Error: {e.Message}");
                    }

                    // Only the windows of the last process checked are logged.
                    log.Info("Chrome Launcher issue INFO: process windows: " + string.Join(",", openWindows.Values));
                }

                log.Info($"Sum loop counter when fix MCl process: {loopCounter}");
                log.Info($"necessaryWindow.Key - necessaryWindow.Value: {necessaryWindow.Key} - {necessaryWindow.Value}");
                log.Info("currentApplicationInfo.PName: " + currentApplicationInfo.PName);
                log.Info($"currentApplicationInfo.proc: {currentApplicationInfo.proc}");

                // If nothing was found, Hwnd becomes IntPtr.Zero, while proc, PID and PName keep
                // their earlier values.
                currentApplicationInfo.Hwnd = necessaryWindow.Key;
            }
            catch (Exception ex)
            {
                // Any other exception ends the search and leaves Hwnd unchanged.
                log.Error("FixChromeLauncherProcess", ex);
            }
        }
    }
}
