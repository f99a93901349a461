/*
 * Holds the adb argument templates, placeholder tokens, file locations and retry limits that
 * AdbHelper uses. Each template carries bracketed tokens, and AdbHelper replaces them with
 * sanitized values before passing the result to adb as its argument string. The token constants
 * below must match the text inside the templates exactly, or Replace leaves the token in the
 * command unchanged.
 */
namespace Zenlelin.Services.Constants
{
    public static class AdbConstants
    {
        public static readonly string StopApplicationCommand = "-s [ipadress] shell am force-stop [application]";
        public static readonly string StartApplicationCommand = "-s [ipadress] shell monkey -p [application] -c android.intent.category.LAUNCHER 1";
        public static readonly string RebootDeviceCommand = "-s [ipadress] reboot";
        public static readonly string ShutDownDeviceCommand = "-s [ipadress] reboot -p";
        public static readonly string InstallApkCommand = "-s [ipadress] install -r -d [apk]";
        public static readonly string AdbEnableTcpCommand = "-s [ipadress] tcpip 5555";
        public static readonly string AdbDevicesCommand = "devices";
        public static readonly string AdbConnectCommand = "connect [ipadress]";
        public static readonly string AdbDisconnectCommand = "disconnect [ipadress]";
        public static readonly string AdbSleepCommand = "-s [ipadress] shell input keyevent 223";
        public static readonly string AdbWakeUpCommand = "-s [ipadress] shell input keyevent 26";
        /// <summary>
        /// The pipe and grep are part of the text after shell, and no local shell is involved, so
        /// they are passed on for the device side to interpret; GetPowerState only looks for true
        /// in what comes back.
        /// </summary>
        public static readonly string AdbCheckPowerStateCommand = "-s [ipadress] shell dumpsys power | grep mHoldingDisplaySuspendBlocker";

        public static readonly string IpAddressTemplate = "[ipadress]";
        public static readonly string ApplicationTemplate = "[application]";
        public static readonly string ApkTemplate = "[apk]";
        /// <summary>
        /// Matched as a substring of the install output by AdbHelper.UpdateApplication to decide
        /// whether an install worked.
        /// </summary>
        public static readonly string SuccessTemplate = "Success";
        /// <summary>
        /// Joined to AdbExeFileName by plain string concatenation, so this value must end with a
        /// path separator.
        /// </summary>
        public static readonly string AdbFileName = " C:\\Apps\\platform-tools_r30.0.4-windows\\platform-tools\\";
        public static readonly string AdbExeFileName = "adb.exe";
        public static readonly string AgentApplicationName = "com.renmemex.android_tv";
        public static readonly string AgentApkFile = "C:\\ProgramData\\Bravavan Technologies\\zenlelin-client\\RenmeMex.apk";
        /// <summary>
        /// Code page used to decode adb output in WaitGetOutput and GetOutput.
        /// </summary>
        public static readonly int OEMUnitedStatesIBMCodePage = 437;
        /// <summary>
        /// Retry cap for UpdateApplication: the install runs once, then up to this many more times,
        /// so 10 allows at most 11 runs.
        /// </summary>
        public static readonly int MaxAttemptsToUpdateSpacedesk = 10;
        public static readonly int MaxAttemptsToStartOfflineDevice = 5;
    }
}
