/*
 * Playlist item kinds numbered from 1, so a zero value matches no named member.
 */
namespace Zenlelin.Domain.Core.Enumerations
{
    public enum PlaylistItemType
    {
        File = 1,
        Url = 2,
        LocalFile = 3,
        Mixed = 4,
        Foregroung = 5,
        App = 6
    }
}
