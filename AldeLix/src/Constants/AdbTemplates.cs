namespace AldeLix.Constants
{
    /// <summary>
    /// Placeholders in the adb commands and the viewer's settings file, and words read from adb's
    /// output.
    /// </summary>
    public static class AdbTemplates
    {
        /// <summary>
        /// These spellings, including "ipadress", must match the placeholders in AdbConstants
        /// exactly.
        /// </summary>
        public static readonly string IpAddress = "[ipadress]";
        public static readonly string Device = "[device]";
        public static readonly string Application = "[application]";
        public static readonly string Apk = "[apk]";
        public static readonly string DeviceKey = "[devicekey]";

        public static readonly string FillIpHere = "FILL_IP_HERE";
        public static readonly string KeyCompressionTypeStringValue = "KEY_COMPRESSION_TYPE";
        public static readonly string MapTag = "</map>";

        public static readonly string AlreadyConnected = "already connected";
        /// <summary>
        /// This text is also contained in "already connected", so that text must be checked first.
        /// </summary>
        public static readonly string Connected = "connected";
        public static readonly string Success = "Success";
        public static readonly string VersionName = "versionName";
    }
}
