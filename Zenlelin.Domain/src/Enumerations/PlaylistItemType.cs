namespace Zenlelin.Domain.Enumerations
{
    /// <summary>
    /// Values start at 1 to match the integers stored in PlaylistItem.PlaylistItemType.
    /// </summary>
    public enum PlaylistItemType
    {
        /// <summary>
        /// Playlist Item (File) [1]
        /// </summary>
        File = 1,

        /// <summary>
        /// Playlist Item (URL) [2]
        /// </summary>
        Url = 2,

        /// <summary>
        /// Playlist Item (Local File) [3]
        /// </summary>
        LocalFile = 3
    }
}
