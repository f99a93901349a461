/*
 * Transition effects; FadeThroughWhite is 0 and so the default, Cut is 2.
 */
namespace Zenlelin.Domain.Core.Enumerations
{
    public enum TransitionEffect
    {
        FadeThroughWhite = 0,
        FadeThroughBlack = 1,
        Cut = 2,
    }
}
