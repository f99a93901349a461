using System;
using System.IO;

namespace AldeLix.Constants
{
    /// <summary>
    /// adb commands the agent runs for the Android displays on its network, and where it keeps
    /// adb. [ipadress], [device], [application] and [apk] are replaced before a command runs.
    /// </summary>
    public static class AdbConstants
    {
        public static readonly string AdbInstallationFileName = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "Bravavan Technologies",
            "zenlelin-client") + "\\";

        /// <summary>
        /// The folder of adb.exe, ending with a backslash; the downloaded zip unpacks into it.
        /// </summary>
        public static readonly string AdbFileName = AdbInstallationFileName + "platform-tools\\";
        public static readonly string AdbExeFileName = "adb.exe";
        public static readonly string AdbZipFileName = "adb.zip";
        public static readonly string LatestAdbToolUrl = "https://dl.google.com/android/repository/platform-tools-latest-windows.zip";
        public static readonly string LatestAdbToolReserveUrl = "https://dl.google.com/android/repository/platform-tools_r30.0.4-windows.zip";

        public static readonly string AdbDevicesCommand = "devices";
        public static readonly string AdbConnectCommand = "connect [ipadress]";
        public static readonly string AdbDisconnectCommand = "disconnect [ipadress]";
        public static readonly string AdbEnableTcpCommand = "-s [device] tcpip 5555";
        public static readonly string AdbRootCommand = "-s [ipadress] root";
        public static readonly string RebootDeviceCommand = "-s [ipadress] reboot";
        public static readonly string StopApplicationCommand = "-s [ipadress] shell am force-stop [application]";
        public static readonly string StartApplicationCommand = "-s [ipadress] shell monkey -p [application] -c android.intent.category.LAUNCHER 1";
        public static readonly string InstallApkCommand = "-s [ipadress] install -r -d [apk]";

        public static readonly string SpacedeskApplicationName = "ph.spacedesk.beta";
        public static readonly string SpacedeskApkFile = AdbInstallationFileName + "spacedesk.apk";

        /// <summary>
        /// The spacedesk viewer's settings file, written beside adb before it is pushed.
        /// </summary>
        public static readonly string ConfigFileName = SpacedeskApplicationName + "_preferences.xml";
        public static readonly string PushSpacedeskConfigurationCommand = "-s [ipadress] push \"" + AdbFileName + ConfigFileName + "\" /data/data/" + SpacedeskApplicationName + "/shared_prefs/";
        public static readonly string PullSpacedeskConfigurationCommand = "-s [ipadress] shell cat /data/data/" + SpacedeskApplicationName + "/shared_prefs/" + ConfigFileName;
        public static readonly string GetSpacedeskStatus = "-s [ipadress] shell dumpsys package " + SpacedeskApplicationName;

        /// <summary>
        /// Entry added to the viewer's settings; [devicekey] is replaced by the device key.
        /// </summary>
        public static readonly string AdbDeviceKeyTag = "<string name=\"device_key\">[devicekey]</string>";

        public static readonly string AdbBaseSettingsKey = @"SOFTWARE\datronicsoft\spacedesk";
        public static readonly string WallKeyPrefix = "Wall";
        public static readonly string ClientDescription = "ClientDescription";

        /// <summary>
        /// Code page 437, in which adb writes its output.
        /// </summary>
        public static readonly int OEMUnitedStatesIBMCodePage = 437;
        public static readonly int MaxAttemptsToUpdateSpacedesk = 10;
    }
}
