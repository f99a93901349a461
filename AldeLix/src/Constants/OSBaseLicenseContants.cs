namespace AldeLix.Constants
{
    /// <summary>
    /// Positions in an OSBASE licence file, a registry export: a key line "[SOFTWARE\...]" loses
    /// its first and last character, and a value line "Name"="Value" loses its quotes and splits
    /// at '=' into a name and a value.
    /// </summary>
    public static class OSBaseLicenseContants
    {
        public static readonly int LicenseFileFirstIndexToRemoveSquareBrackets = 1;
        public static readonly int LicenseFileSecondIndexToRemoveSquareBrackets = 2;
        public static readonly int LicenseLineValuesCount = 2;
        public static readonly int LicenseFileRegistryEntryNameIndex = 0;
        public static readonly int LicenseFileRegistryEntryValueIndex = 1;
    }
}
