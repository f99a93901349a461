using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using DisplayDevInformation;
using log4net;
using AldeLix.DraroLio.Info_classes;
using Process = System.Diagnostics.Process;
using ScreenInfo1 = AldeLix.DraroLio.Info_classes.ScreenInfo1;
using MonitorInformation = DisplayDevInformation.DisplayDevInformation.MONITOR_INFORMATION;

namespace AldeLix.DraroLio.ScreenManager
{
    public static partial class ScreenManager
    {
	    public static AldeLix.Forms.LoadingSplash Splash { get; set; }
	    public static bool IsSplashFinished { get; set; }
		public static Dictionary<int, int> AppToProcIDMapping { get; set; }
		public static Dictionary<int, string> ProcScreenOverride { get; set; }

		public static List<ScreenInfo1> ScreenInfoList => _screenInfoList;

		public static List<MonitorInformation> MonitorsInfo {
		    get {
		        lock (_lockGetMonitorsInfo) {
		            if (monitorsInfo == null) {
		                try {
		                    var os = Environment.OSVersion;
		                    // The version is compared as a whole: 6.1 and later pass, while 6.0 leaves
		                    // the list empty.
		                    if (os.Platform != PlatformID.Win32NT || os.Version < new Version(6, 1)) {
		                        // not OS supported 
		                        monitorsInfo = new List<MonitorInformation>();
		                    } else {

		                        var displayDevInformation = new DisplayDevInformation.DisplayDevInformation();
		                        var activeMonitors = displayDevInformation.AllMonitors.Where(m => m.State.HasFlag(DevStates.ACTIVE)); // only on the active monitors 

		                        // Keeps the first active monitor for each distinct Registry_Key.
		                        var monitorsNo0 = activeMonitors.GroupBy(m => m.Registry_Key).Select(y => y.First());

		                        // The text after "UID" must parse as Int64; otherwise Convert
		                        // throws and the catch below leaves the list empty.
		                        var monitorsNot0 = activeMonitors.Where(m => !monitorsNo0.Select(m0 => Convert.ToInt64(m0.Registry_Key.Substring(m0.Registry_Key.IndexOf("UID") + 3))).Contains(Convert.ToInt64(m.Registry_Key.Substring(m.Registry_Key.IndexOf("UID") + 3)))).GroupBy(m => m.Registry_Key).Select(y => y.First());

                                monitorsInfo = monitorsNo0.ToList();
                                monitorsInfo.AddRange(monitorsNot0);

		                        if (monitorsInfo.GroupBy(mmonitor => mmonitor.Registry_Key).Any(x => x.Count() > 1)) {
                                    monitorsInfo = monitorsInfo.OrderBy(m => m.Registry_Key).ThenBy(monitor => Convert.ToInt64(monitor.Registry_Key.Substring(monitor.Registry_Key.IndexOf("UID") + 3))).ToList();
		                        } else {
		                            // Numeric UID order puts UID9 before UID10, which plain string
		                            // order would reverse.
		                            monitorsInfo =
		                                monitorsInfo.OrderBy(
		                                        monitor => Convert.ToInt64(monitor.Registry_Key.Substring(monitor.Registry_Key.IndexOf("UID") + 3)))
		                                    .ToList();
		                        }

		                        // An empty list makes First() throw on the next line, which the
		                        // catch turns into an empty result.
		                        var primaryScreen = monitorsInfo.FirstOrDefault(x => x.State_Flags.HasFlag(DisplayDevices.DisplayDeviceStateFlags.PrimaryDevice));
                                if (monitorsInfo.First().Device_Name != primaryScreen.Device_Name) {
		                            // The primary swaps places with the former first entry, so
		                            // every other monitor keeps its position.
		                            var first = monitorsInfo.First();
		                            var primaryIndex = monitorsInfo.IndexOf(primaryScreen);
		                            monitorsInfo[0] = primaryScreen;
		                            monitorsInfo[primaryIndex] = first;
                                }
		                    }

		                } catch (Exception ex) {
		                    // Failures are logged and cached as an empty list until the cache is
		                    // cleared.
		                    _log.Error(ex);
		                    monitorsInfo = new List<MonitorInformation>();
		                }

		                // This filter also runs on the unsupported-OS and error paths.
		                monitorsInfo = monitorsInfo.Where(m => !string.IsNullOrEmpty(m.Device_Name)).ToList();

		            }
		        }

		        return monitorsInfo;
		    }
		}

        /// <summary>
        /// The next MonitorsInfo read rebuilds the list under the lock.
        /// </summary>
        public static void ClearMonitorsInfoCache() { monitorsInfo = null; }

        private static System.Collections.Generic.List<AldeLix.DraroLio.Info_classes.ScreenInfo1> _myRegisteredScreens = null;

        private static System.Collections.Generic.List<AldeLix.DraroLio.Info_classes.ProcessInfo> _processesData;

        private static System.Collections.Generic.List<ScreenAppData> _screenAppDataList = null;
        private static System.Collections.Generic.List<AldeLix.DraroLio.Info_classes.ScreenInfo1> _screenInfoList;
        public static System.Collections.Generic.List<DisplayDevInformation.DisplayDevInformation.MONITOR_INFORMATION> monitorsInfo;

        private const int NoWindowTimeoutMs = 30000;
        private const int ScreenWatchDurationMs = 20000;
        private const int ScreenWatchIntervalMs = 250;
        private const int MaxScreenWatchCorrections = 10;
    }
}
