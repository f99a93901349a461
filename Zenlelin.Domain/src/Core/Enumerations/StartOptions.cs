/*
 * Start choices; Default is 0 and Playlist implicitly takes 1 after it.
 */
namespace Zenlelin.Domain.Core.Enumerations
{
    public enum StartOptions
    {
        Default = 0,
        Playlist
    }
}
