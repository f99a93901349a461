using System.Collections.Generic;

namespace AldeLix.Walls.Constants
{
    /// <summary>
    /// Registry names and fixed values for OSBase video walls and mirroring. Every member except
    /// CheckIfFirstTimeUsage is static readonly, so its value is set once when the type
    /// initializes. CheckIfFirstTimeUsage is a writable static shared by the whole process.
    /// </summary>
    public static class OsBaseConstants
    {
        /// <summary>
        /// OSBase registry path
        /// </summary>
        public static readonly string BaseRegistryKey = @"SOFTWARE\OSBASE";

        /// <summary>
        /// osBases registry key for storing information about the last initialized device
        /// </summary>
        public static readonly string IDisplayKeyName = "iDisplay";

        /// <summary>
        /// osBase registry key for storing information about previously set display settings
        /// </summary>
        public static readonly string MDisplayKeyName = "MDISPLAY";

        /// <summary>
        /// osBase registry key for storing information about previously set display settings
        /// </summary>
        public static readonly string WDisplayKeyName = "WDISPLAY";

        /// <summary>
        /// osBase registry key for storing the map of the ddmgr visual device to the osBase device ("DevicePath" property value)
        /// </summary>
        public static readonly string DeviceMapKeyName = "DeviceMap";

        /// <summary>
        /// osBase registry key for storing information about the video stream quality 
        /// </summary>
        public static readonly string QualityKeyName = "Quality";

        /// <summary>
        /// osBase registry key for storing information about video walls count
        /// </summary>
        public static readonly string WallCountKeyName = "WallCount";

        /// <summary>
        /// osBase registry key for storing information about previously created video walls
        /// </summary>
        public static readonly string WallKeyName = @"Wall{0}";

        /// <summary>
        /// osBase registry key for storing information about wall settings
        /// </summary>
        public static readonly string WallKeyPrefix = @"wall";

        /// <summary>
        /// Prefix of "Wall" key name
        /// </summary>
        public static readonly string WallName = "Wall";

        /// <summary>
        /// osBase registry key for storing information about the number of monitors in the current video wall
        /// </summary>
        public static readonly string ScreenCountKeyName = @"ScreenCount";

        /// <summary>
        /// Value name for storing the height of the virtual screen (video wall)
        /// </summary>
        public static readonly string WallDisplayHeight = @"WallDisplayHeight";

        /// <summary>
        /// Value name for storing the width of the virtual screen (video wall)
        /// </summary>
        public static readonly string WallDisplayWidth = @"WallDisplayWidth";

        /// <summary>
        /// Value name for storing the height of monitors in the video wall
        /// </summary>
        public static readonly string WallHeight = @"WallHeight";

        /// <summary>
        /// Value name for storing the width of monitors in the video wall
        /// </summary>
        public static readonly string WallWidth = @"WallWidth";

        /// <summary>
        /// Value name for storing the angle of monitors in the video wall
        /// </summary>
        public static readonly string WallAngle = @"WallAngle";

        /// <summary>
        /// Value name for storing the number of columns in the video wall
        /// </summary>
        public static readonly string WallDisplayCol = @"WallDisplayCol";

        /// <summary>
        /// Value name for storing the number of rows in the video wall
        /// </summary>
        public static readonly string WallDisplayRow = @"WallDisplayRow";

        /// <summary>
        /// Value name for storing the width of space between monitors horizontally
        /// </summary>
        public static readonly string BezelWidth = @"BezelWidth";

        /// <summary>
        /// Value name for storing the width of space between monitors vertically
        /// </summary>
        public static readonly string BezelHeight = @"BezelHeight";

        /// <summary>
        /// Value name for storing the width of a monitor in the video wall
        /// </summary>
        public static readonly string Width = @"Width";

        /// <summary>
        /// Value name for storing the height of a monitor in the video wall
        /// </summary>
        public static readonly string Height = @"Height";

        /// <summary>
        /// Value name for storing the angle of a monitor in the video wall
        /// </summary>
        public static readonly string Rotation = @"Rotation";

        /// <summary>
        /// Value name for storing the monitor's horizontal position
        /// </summary>
        public static readonly string OriginX = @"OriginX";

        /// <summary>
        /// Value name for storing the monitor's vertical position
        /// </summary>
        public static readonly string OriginY = @"OriginY";

        /// <summary>
        /// List of osBases registry values which should be converted to DWORD format
        /// </summary>
        public static readonly IEnumerable<string> WallPropertyNames = new List<string>
        {
            WallDisplayHeight,
            WallDisplayWidth,
            WallHeight,
            WallWidth,
            WallDisplayCol,
            WallDisplayRow,
            BezelWidth,
            BezelHeight
        };

        /// <summary>
        /// ID of the first group in WDDDMgrGroupList for walls and mirroring
        /// </summary>
        public static readonly uint BaseGroupId = 1073741824;

        /// <summary>
        /// Default value of "Quality" value in osBase registry
        /// </summary>
        public static readonly int QualityDefaultValue = 90;

        /// <summary>
        /// Number of monitor letters in a group
        /// </summary>
        public static readonly int MonitorsInGroupCount = 26;

        /// <summary>
        /// First monitor in wall configuration contains rotation 
        /// </summary>
        public static readonly int RotationCharacterIndex = 0;

        /// <summary>
        /// Nothing was found for this index
        /// </summary>
        public static readonly int NotExistingIndex = -1;

        /// <summary>
        /// Marker indicating that it is Video Wall configuration (for ScreenListReader.exe)
        /// </summary>
        public static readonly int ZeroType = 0;

        /// <summary>
        /// Starting ASCII symbol
        /// </summary>
        public static readonly int StartCharLetter = 0;

        /// <summary>
        /// Ending the ASCII symbol
        /// </summary>
        public static readonly int EndCharLetter = 1;

        /// <summary>
        /// For mirroring and Wall (1-st symbol – rotation)
        /// </summary>
        public static readonly int MinWallOrMirrorGroupLength = 2;

        /// <summary>
        /// To prevent an infinite loop
        /// </summary>
        public static readonly int MaxLoopCountForRetrieveScreensProcess = 50;

        /// <summary>
        /// Wall or Mirror - Rotation character
        /// </summary>
        public static readonly char RotationCharacter = '2';

        /// <summary>
        /// Mirroring - mirror character
        /// </summary>
        public static readonly char MirrorTypeCharacter = '4';

        /// <summary>
        /// Wall – wall character
        /// </summary>
        public static readonly char WallTypeCharacter = '8';

        /// <summary>
        /// Format for converting DWORD registry values to a hexadecimal string
        /// </summary>
        public static readonly string DwordToStringFormat = "X";

        /// <summary>
        /// Eight '0' characters, the full hex width of a 32-bit DWORD. Formatting with "X" drops
        /// leading zeros, so a value such as "1A" comes out shorter than this.
        /// </summary>
        public static readonly string TRAILING_ZEROS = "00000000";

        /// <summary>
        /// Name of the executable file for reading the device list
        /// </summary>
        public static readonly string ScreenListReaderExe = "GetDeviceList.exe";

        /// <summary>
        /// The registry key for storing application software currently installed in windows
        /// </summary>
        public static readonly string InstalledInWindowsAppsKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        /// <summary>
        /// The registry key for storing application software currently installed in windows x64
        /// </summary>
        public static readonly string InstalledInWindows64AppsKey = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall";

        /// <summary>
        /// Application name (from registry of currently installed programs)
        /// </summary>
        public static readonly string ApplicationNameRegistryKey = "DisplayName";

        /// <summary>
        /// Application version (from registry of currently installed programs)
        /// </summary>
        public static readonly string ApplicationVersionRegistryKey = "DisplayVersion";

        /// <summary>
        /// Application name
        /// </summary>
        public static readonly string OsbaseApplicationName = "OSBASE";

        /// <summary>
        /// Will check licensing starting at 1
        /// </summary>
        public static bool CheckIfFirstTimeUsage = true;
    }
}
