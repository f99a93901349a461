namespace Zenlelin.RealTimeInteraction.Desktop.Enumerations
{
    /// <summary>
    /// Values start at 1, so a zero command matches no action.
    /// </summary>
    public enum PlayerHandlingType
    {
        /// <summary>
        /// Move the passed screen's player to the next item in the playlist queue
        /// </summary>
        Forwards = 1,

        /// <summary>
        /// Move the passed screen's player to the previous item in the playlist queue
        /// </summary>
        Backwards = 2,

        /// <summary>
        /// Reload content (refresh), begin with the first item
        /// </summary>
        Refresh = 3,

        /// <summary>
        /// Start the desired screen
        /// </summary>
        Start = 4,

        /// <summary>
        /// Stop the desired screen
        /// </summary>
        Stop = 5
    }
}
