namespace Zenlelin.Domain.Core.Constants.Desktop
{
    /// <summary>
    /// Method names used as SignalR hub and client method identifiers. The server and the agent
    /// must use the same string, so renaming a value breaks the call silently instead of failing at
    /// compile time.
    /// </summary>
    public static class SignalRApiConstants
    {
        public static readonly string ShutDown = "ShutDown";
        public static readonly string Restart = "Restart";
        public static readonly string GetData = "GetData";
        public static readonly string SetMachineSchedule = "SetMachineSchedule";
        public static readonly string OffClient = "OffClient";
        public static readonly string OnClient = "OnClient";
        public static readonly string GetSchedule = "GetSchedule";
        /// <summary>
        /// The member name and the wire value differ. The string "FetchScheduleData" is what goes
        /// over the connection.
        /// </summary>
        public static readonly string GetScheduleData = "FetchScheduleData";
        /// <summary>
        /// As above, the wire name here is "FetchMachineData".
        /// </summary>
        public static readonly string GetMachineData = "FetchMachineData";

        /// <summary>
        /// Invokes when client accepted on server side and joined to his own machine group.
        /// </summary>
        public static readonly string RegisterToDesktopMachineGroup = "RegisterToDesktopMachineGroup";

        /// <summary>
        /// Invokes when client not registered to any of desktop groups, for receiving temporary data from server
        /// </summary>
        public static readonly string RegisterToTemporaryGroup = "RegisterToTemporaryGroup";

        /// <summary>
        /// Invokes when client receive message from web client(for example, when web client sended message about screen changes)
        /// </summary>
        public static readonly string ReadServerMessage = "ReadServerMessage";

        public static readonly string ChangeScreen = "ChangeScreen";
        public static readonly string PlaylistChanged = "PlaylistChanged";
        public static readonly string HandlePlaylist = "HandlePlaylist";
        public static readonly string StopContent = "StopContent";
        public static readonly string CleanMonitors = "CleanMonitors";
        public static readonly string CleanMonitor = "CleanMonitor";
        public static readonly string FetchLocalData = "FetchLocalData";
        public static readonly string EnableIdentifyScreens = "EnableIdentifyScreens";
        public static readonly string DisableIdentifyScreens = "DisableIdentifyScreens";
        public static readonly string ScheduleUpdated = "ScheduleUpdated";
        public static readonly string LicenseActivated = "LicenseActivated";
        public static readonly string ReloginDesktop = "ReloginDesktop";
        public static readonly string UpdateToken = "UpdateToken";
        public static readonly string UpdateClient = "UpdateClient";

        /// <summary>
        /// This functionality works using ObservableFileDownloader.
        /// </summary>
        public static readonly string DownloadFromServer = "DownloadFromServer";

        /// <summary>
        /// workflow after import new backup needs to sign out user(performs check current session token with refresh session token if invalid)
        /// to establish correct connection
        /// </summary>
        public static readonly string CheckTokenAfterImportNewBackup = "CheckTokenAfterImportNewBackup";
        public static readonly string RecognizeWallsApplication = "RecognizeWallsApplication";
        public static readonly string StartPresetPackageCreation = "StartPresetPackageCreation";
        public static readonly string ApplyPresetOnMachine = "ApplyPresetOnMachine";
        public static readonly string GetClientVersion = "GetClientVersion";
        public static readonly string ChangeScreenImageResolution = "ChangeScreenImageResolution";
        public static readonly string ResetScreensImageResolution = "ResetScreensImageResolution";
        public static readonly string SetRefreshRate = "SetRefreshRate";

        public static readonly string ConnectToDesktopForRemoteControl = "ConnectToDesktopForRemoteControl";
        public static readonly string SetCursorPosition = "SetCursorPosition";
        /// <summary>
        /// The member names use a "Set" prefix, but the wire values are "ClickDesktop",
        /// "ScrollDesktop" and "ScrollDesktopHorizontal".
        /// </summary>
        public static readonly string SetClickEvent = "ClickDesktop";
        public static readonly string SetScrollEvent = "ScrollDesktop";
        public static readonly string SetScrollEventHorizontal = "ScrollDesktopHorizontal";
        public static readonly string SetKeyCode = "SetKeyCode";

        public static readonly string RefreshPreset = "RefreshPreset";
        public static readonly string ApplyMonitorAdjustment = "ApplyMonitorAdjustment";
        public static readonly string CalibrateWall = "CalibrateWall";
        public static readonly string TurnOnScreensIdentification = "TurnOnScreensIdentification";
        public static readonly string TurnOffScreensIdentification = "TurnOffScreensIdentification";
        public static readonly string RestartWithAdminRights = "RestartWithAdminRights";
        public static readonly string CheckIfClientIsRunningAsAdmin = "CheckIfClientIsRunningAsAdmin";
        public static readonly string CheckIfClientIsAbleForUsage = "CheckIfClientIsAbleForUsage";
        public static readonly string StopAllContent = "StopAllContent";
        public static readonly string Reset = "Reset";
        public static readonly string GenerateOSBaseLicenseFile = "GenerateOSBaseLicenseFile";
        public static readonly string ActivateLicenseFile = "ActivateLicenseFile";
        public static readonly string DownloadOSBaseLicenseFile = "DownloadOSBaseLicenseFile";

        /// <summary>
        /// Client will rename location without any server-client synch
        /// </summary>
        public static readonly string RenameLocationAsync = "RenameLocationAsync";

        public static readonly string ConnectDevice = "ConnectDevice";
        public static readonly string RelaunchAldeLix = "RelaunchAldeLix";
        public static readonly string DownloadLogs = "DownloadLogs";
        public static readonly string SetTemporarySnapshotInterval = "SetTemporarySnapshotInterval";

        /// <summary>
        /// Invokes on the server, for canceling user's ClientWebSocket
        /// </summary>
        public static readonly string RemoteControlSessionDisconnectInvoke = "RemoteControlSessionDisconnect";

        /// <summary>
        /// Invokes on the client, for enable data streaming from client to server
        /// </summary>
        public static readonly string RemoteControlStreamingInvoke = "RemoteControlStreaming";

        /// <summary>
        /// Invokes on the client, for sending remote control scaling data to server
        /// </summary>
        public static readonly string SendRemoteControlScalingInvoke = "SendRemoteControlScaling";

        public static readonly string GetWindowsPreviewInfoAsync = "GetWindowsPreviewInfoAsync";

        #region Android client interaction
        /// <summary>
        /// Retrieves the list of devices already connected to ADB
        /// </summary>
        public static readonly string AdbGetConnectedDevices = "AdbGetConnectedDevices";

        /// <summary>
        /// Enables the wireless access for previously connected device
        /// </summary>
        public static readonly string AdbEnableWirelessAccess = "AdbEnableWirelessAccess";

        /// <summary>
        /// Connects new androidDevice in ADB (wireless or by USB)
        /// </summary>
        public static readonly string AdbConnectDevice = "AdbConnectDevice";
        
        /// <summary>
        /// Remove the device from ADB (wireless or by USB)
        /// </summary>
        public static readonly string AdbDisconnectDevice = "AdbDisconnectDevice";

        /// <summary>
        /// Starts the Spacedesk application on the device
        /// </summary>
        public static readonly string AdbStartSpacedesk = "AdbStartSpacedesk";

        /// <summary>
        /// Stops the Spacedesk application on the device
        /// </summary>
        public static readonly string AdbStopSpacedesk = "AdbStopSpacedesk";

        /// <summary>
        /// Restarts the Spacedesk application on the device
        /// </summary>
        public static readonly string AdbRestartSpacedesk = "AdbRestartSpacedesk";


        /// <summary>
        /// Reboots the device
        /// </summary>
        public static readonly string AdbRebootDevice = "AdbRebootDevice";


        /// <summary>
        /// Reconnects the device
        /// </summary>
        public static readonly string AdbReconnectDevice = "AdbReconnectDevice";

        /// <summary>
        /// Updates the Spacedesk configuration on the device
        /// </summary>
        public static readonly string AdbUpdateSpacedesk = "AdbUpdateSpacedesk";


        /// <summary>
        /// Returns the Spacedesk configuration from the device
        /// </summary>
        public static readonly string AdbGetSpacedeskConfiguration = "AdbGetSpacedeskConfiguration";

        /// <summary>
        /// Updates the Spacedesk configuration for device in database
        /// </summary>
        public static readonly string AdbUpdateSpacedeskConfiguration = "AdbUpdateSpacedeskConfiguration";

        /// <summary>
        /// Updates the Spacedesk configuration for all connected devices
        /// </summary>
        public static readonly string AdbUpdateSpacedeskConfigurationForAllDevices =
            "AdbUpdateSpacedeskConfigurationForAllDevices";

        /// <summary>
        /// Updates the Spacedesk configuration for default settings
        /// </summary>
        public static readonly string AdbUpdateDefaultSpacedeskConfiguration =
            "AdbUpdateDefaultSpacedeskConfiguration";

        /// <summary>
        /// Updates the Spacedesk configuration with multiple settings
        /// </summary>
        public static readonly string AdbUpdateMultipleSpacedeskConfiguration =
            "AdbUpdateMultipleSpacedeskConfiguration";

        /// <summary>
        /// Checks the Spacedesk configuration from the device and verifies that the configuration is applied
        /// </summary>
        public static readonly string AdbGetSpacedeskStatus = "AdbGetSpacedeskStatus";

        /// <summary>
        /// Updates the Spacedesk configuration from the uploaded file
        /// </summary>
        public static readonly string AdbUploadSpacedeskFile = "AdbUploadSpacedeskFile";

        /// <summary>
        /// Retrieves the machine local IP address
        /// </summary>
        public static readonly string AdbGetLocalIpAddress = "AdbGetLocalIpAddress";

        /// <summary>
        /// Retrieves the information about desktop client - it's IP address and it's list of saved Spacedesk devices
        /// </summary>
        public static readonly string AdbGetClientInfo = "AdbGetClientInfo";

        /// <summary>
        /// Checks if desktop client is able to connect to server for Spacedesk device updates
        /// </summary>
        public static readonly string AdbCheckDeviceAvailable = "AdbCheckDeviceAvailable";


        /// <summary>
        /// Removes all devices with the same key and keeps only one with targeted key
        /// </summary>
        public static readonly string AdbRemoveDeviceKeysDuplicates =
            "AdbRemoveDeviceKeysDuplicates";
  
        #endregion
    }
}
