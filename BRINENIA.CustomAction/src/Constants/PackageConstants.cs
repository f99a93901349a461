namespace BRINENIA.WPFWizard.Constants
{
    public static class PackageConstants
    {
        /// <summary>
        /// Part of the DisplayName under which the OSBASE display driver is listed among the
        /// installed programs.
        /// </summary>
        public static readonly string OSBaseDriverRegistryName = "OSBASE";
    }
}
