/*
 * Three display function kinds; iDisplay is 0 and the default.
 */
namespace Zenlelin.Common.Domain.Enums.Walls
{
    public enum FunctionType
    {
        iDisplay,
        mDisplay,
        wDisplay
    }
}
