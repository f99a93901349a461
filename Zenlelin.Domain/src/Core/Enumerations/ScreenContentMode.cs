/*
 * Screen content kinds: None (0), a playlist, a schedule or a single app.
 */
namespace Zenlelin.Domain.Core.Enumerations
{
    public enum ScreenContentMode
    {
        None = 0,
        Playlist = 1,
        Schedule = 2,
        SingleApp = 3
    }
}
