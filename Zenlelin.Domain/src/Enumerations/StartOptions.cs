/*
 * Startup content choice for a monitor: 0 Default or 1 Playlist.
 */
namespace Zenlelin.Domain.Enumerations
{
    public enum StartOptions
    {
        Default = 0,
        Playlist = 1
    }
}
