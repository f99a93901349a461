/*
 * Four screen orientations; Landscape is 0, the flipped variants take 2 and 3.
 */
namespace Zenlelin.Domain.Core.Enumerations
{
    public enum ScreenRotationMode
    {
        Landscape = 0,
        Portrait = 1,
        LandscapeFlipped = 2,
        PortraitFlipped = 3
    }
}
