namespace AldeLix.Walls.Constants
{
    /// <summary>
    /// SystemKeyName, CurrentControlSetKeyName, ServicesKeyName and SpacedeskServiceKeyName are
    /// single path segments. Joined with backslashes they form
    /// SYSTEM\CurrentControlSet\Services\spacedeskService, the Windows registry key of that
    /// service. WallInfo and VolatileSubKey hold the same name, "Volatile".
    /// </summary>
    public static class SpacedeskConstants
    {
        /// <summary>
        /// SYSTEM
        /// </summary>
        public static readonly string SystemKeyName = "SYSTEM";

        /// <summary>
        /// CurrentControlSet
        /// </summary>
        public static readonly string CurrentControlSetKeyName = "CurrentControlSet";

        /// <summary>
        /// Services
        /// </summary>
        public static readonly string ServicesKeyName = "Services";

        /// <summary>
        /// Spacedesk service name
        /// </summary>
        public static readonly string SpacedeskServiceKeyName = "spacedeskService";

        /// <summary>
        /// Spacedesk base settings
        /// </summary>
        public static readonly string BaseSettingsKey = @"SOFTWARE\datronicsoft\spacedesk";

        /// <summary>
        /// Spacedesk service information
        /// </summary>
        public static readonly string ServiceKey = @"SOFTWARE\datronicsoft\spacedesk\Service";

        /// <summary>
        /// Monitors connected status and current wallpaper state in the registry of spacedesk
        /// </summary>
        public static readonly string WallInfo = @"Volatile";

        /// <summary>
        /// Wallpaper registry key
        /// </summary>
        public static readonly string WallPaperKey = @"Software\Microsoft\Windows\CurrentVersion\Explorer\Wallpapers";

        /// <summary>
        /// Key for storing monitors count
        /// </summary>
        public static readonly string EnumSubKey = @"SOFTWARE\datronicsoft\v3DDK\Enum";

        /// <summary>
        /// Key for storing monitors brightness, contrast and colors adjustment
        /// </summary>
        public static readonly string ConnectorsAdapter0Key = @"SOFTWARE\datronicsoft\spcdsk\ConnectorsAdapter0";

        /// <summary>
        /// Key for storing created videowalls
        /// </summary>
        public static readonly string EnumCreativeWallsSubKey = @"SOFTWARE\datronicsoft\spcdsk\EnumCreativeWalls";

        /// <summary>
        /// Key prefix
        /// </summary>
        public static readonly string WallName = @"Wall";

        /// <summary>
        /// Key for storing information about monitors are connected
        /// </summary>
        public static readonly string VolatileSubKey = @"Volatile";


        /// <summary>
        /// Value for storing information about videowall usage
        /// </summary>
        public static readonly string VideoWallEnabled = "VideoWallEnabled";

        /// <summary>
        /// Value for storing the ID of video wall if video wall is enabled
        /// </summary>
        public static readonly string VideoPresentTargetKey = "VideoPresentTargetID";

        /// <summary>
        /// These are registry value names kept verbatim; a changed spelling reads or writes a
        /// different value.
        /// </summary>
        public static readonly string DisplaySettingsWasSet = @"DisplaySettingsWasSet";

        public static readonly string ConnectionCloseDelay = @"ConnectionCloseDelay";

        public static readonly string VideoWallDisconnectDelay = @"VideoWallDisconnectDelay";

        public static readonly string ConnectionLossDelay = @"ConnectionLossDelay";

        public static readonly string ConnectionLossDelayMs = @"ConnectionLossDelayMs";


        /// <summary>
        /// Indicator values are compared with DWORD registry data; by their names, 1 stands for
        /// enabled, set or connected.
        /// </summary>
        public static readonly int VideoWallEnabledIndicator = 1;

        public static readonly int DisplaySettingsWasSetIndicator = 1;

        public static readonly int MonitorConnectedIndicator = 1;

        /// <summary>
        /// Win32 SystemParametersInfo action code for setting the desktop wallpaper (0x0014).
        /// </summary>
        public static readonly uint SPI_SETDESKWALLPAPER = 20;

        /// <summary>
        /// For CREATIVE_WALLS_OR - 1 TO DISABLE PSEUDO WALL_CREATION FEATURE IN D3D.DLL
        /// </summary>
        public static readonly string DefaultWallpaperCoefficient = "0";
    }
}
