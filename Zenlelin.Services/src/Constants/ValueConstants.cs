namespace Zenlelin.Services.Constants
{
    /// <summary>
    /// Value constants of Zenlelin services
    /// </summary>
    public static class ValueConstants
    {
        /// <summary>
        /// Password length
        /// </summary>
        public static readonly int PasswordLength = 8;

        /// <summary>
        /// Default password expiration setting
        /// </summary>
        public static readonly int DefaultPasswordExpirationDays = 60;

        /// <summary>
        /// Expected files count of backup
        /// </summary>
        public static readonly int ExpectedFilesCount = 1;

        /// <summary>
        /// First attached file index
        /// </summary>
        public static readonly int FirstAttachedFileIndex = 0;

        /// <summary>
        /// Default waiting time for used file process
        /// </summary>
        public static readonly int DefaultWaitingTimeForDeletingUsedProcess = 2000;

        /// <summary>
        /// Attempts to delete file
        /// </summary>
        public static readonly int MaxAttemptsToDeleteFile = 6;

        /// <summary>
        /// First version is higher result value
        /// </summary>
        public static readonly int FirstVersionIsHigher = 1;

        /// <summary>
        /// Second version is higher result value
        /// </summary>
        public static readonly int SecondVersionIsHigher = -1;

        /// <summary>
        /// Bytes in one kilobyte
        /// </summary>
        public static readonly int BytesInKilobyte = 1024;

        /// <summary>
        /// Rounding value
        /// </summary>
        public static readonly int RoundingValue = 2;

        /// <summary>
        /// Recently viewed files count
        /// </summary>
        public static readonly int RecentFilesCount = 50;

        /// <summary>
        /// Recently viewed pdf files count
        /// </summary>
        public static readonly int RecentPdfFilesCount = 10;

        /// <summary>
        /// Starting pdf viewer timeout
        /// </summary>
        public static readonly int StartingPdfDelay = 2000;

        /// <summary>
        /// Image cache delay
        /// </summary>
        public static readonly int ImageCacheDelay = 10;
    }
}
