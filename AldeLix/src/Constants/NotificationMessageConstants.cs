namespace AldeLix.Constants
{
    /// <summary>
    /// Notifications sent to the user about this machine; {0} is the machine's location name.
    /// </summary>
    public static class NotificationMessageConstants
    {
        public static readonly string SuccessfulApply = "The preset was applied on {0}.";
        public static readonly string SuccessfulReset = "The monitors of {0} were reset.";
    }
}
