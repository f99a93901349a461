namespace AldeLix.Walls.Constants
{
    /// <summary>
    /// Mirror devices use indices 0 to 15 and wall devices use 16 to 31, sixteen slots each. The
    /// two ranges stay adjacent and disjoint: MaxMirrorIndex + 1 == MinWallIndex. Delays are in
    /// milliseconds: 30000 is 30 s, 4000 is 4 s and 5000 is 5 s. MinimalMacAddressLengthFromSystem
    /// 12 matches a 6-byte MAC written as hex without separators, such as "001A2B3C4D5E".
    /// SpacedeskServiceName repeats SpacedeskConstants.SpacedeskServiceKeyName; both must stay
    /// equal.
    /// </summary>
    public static class ValueConstants
    {
        /// <summary>
        /// MINIMUM Monitors Count
        /// </summary>
        public static readonly int MinMonitorsCount = 0;

        /// <summary>
        /// Min mirror device index
        /// </summary>
        public static readonly int MinMirrorIndex = 0;

        /// <summary>
        /// Maximum mirror device index (visualdev15)
        /// </summary>
        public static readonly int MaxMirrorIndex = 15;

        /// <summary>
        /// First walled device index (visualdev16)
        /// </summary>
        public static readonly int MinWallIndex = 16;

        /// <summary>
        /// Maximum walled device index
        /// </summary>
        public static readonly int MaxWallIndex = 31;

        /// <summary>
        /// Work delay
        /// </summary>
        public static readonly int TimeoutMilliseconds = 30000;

        /// <summary>
        /// Delay after turning off / on the OSBase driver
        /// </summary>
        public static readonly int OSBASERestartDeviceTime = 4000;

        /// <summary>
        /// Delay after service restart spacedeskService
        /// </summary>
        public static readonly int DelayAfterServiceRestart = 5000;

        /// <summary>
        /// Delay between enable videowall state
        /// </summary>
        public static readonly int DelayBetweenEnablingVideoWall = 5000;

        /// <summary>
        /// Min getting mac address from system length
        /// </summary>
        public static readonly int MinimalMacAddressLengthFromSystem = 12;

        public static readonly int AsciiCodeForA = 65;

        /// <summary>
        /// The name of the application for licensing
        /// </summary>
        public static readonly string SpaceWallApplicationName = "SpaceWall";

        /// <summary>
        /// The name of the application for licensing
        /// </summary>
        public static readonly string UsbWallApplicationName = "UsbWall";

        /// <summary>
        /// None application name
        /// </summary>
        public static readonly string NoWallApplicationName = "None";

        /// <summary>
        /// Spacedesk service name
        /// </summary>
        public static readonly string SpacedeskServiceName = "spacedeskService";

        /// <summary>
        /// OSBase service name
        /// </summary>
        public static readonly string DdmgrServiceName = "ddmgr";

        /// <summary>
        /// OSBase Monitors service name
        /// </summary>
        public static readonly string WudfhostServiceName = "WUDFHost";

        /// <summary>
        /// Publisher name
        /// </summary>
        public static readonly string PublisherName = "Sample Publisher Ltd";

        /// <summary>
        /// Wall presets folder
        /// </summary>
        public static readonly string SpaceWallProfilesFolder = @"SpaceWallPresets";

        /// <summary>
        /// Profiles folder mirroring
        /// </summary>
        public static readonly string USBWallProfilesFolder = @"USBWallPresets";

        /// <summary>
        /// Stored mode presets storage file name
        /// </summary>
        public static readonly string StoredPresetsFileName = @"StoredPresets.json";

        /// <summary>
        /// Last set preset storage file name
        /// </summary>
        public static readonly string LastPresetFileName = @"LastPreset.json";

        /// <summary>
        /// Registry value name under which device license keys are stored.
        /// </summary>
        public static readonly string LicenseKeysRegistryName = @"DeviceKeys";
    }
}
