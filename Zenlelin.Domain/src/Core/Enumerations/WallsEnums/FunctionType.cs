/*
 * Three display function kinds, with iDisplay at 0 as the default value.
 */
namespace Zenlelin.Domain.Core.Enumerations.WallsEnums
{
    public enum FunctionType
    {
        iDisplay = 0,
        mDisplay = 1,
        wDisplay = 2
    }
}
