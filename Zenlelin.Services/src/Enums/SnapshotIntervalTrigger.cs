/*
 * Names three trigger values, each backed by a fixed integer.
 */
namespace Zenlelin.Services.Enums
{
    public enum SnapshotIntervalTrigger
    {
        /// <summary>
        /// Zero, so an unassigned value of this enum reads as None.
        /// </summary>
        None = 0,

        Playlist = 1,

        Preset = 2,
    }
}
