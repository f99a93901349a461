/*
 * What a screen shows: nothing, a playlist, a schedule or one application.
 */
namespace Zenlelin.Domain.Enumerations
{
    public enum ScreenContentMode
    {
        None = 0,
        Playlist = 1,
        Schedule = 2,
        SingleApp = 3
    }
}
