/*
 * Three theme choices, with Light at 0 as the zero default and Device last.
 */
namespace Zenlelin.Domain.Core.Enumerations
{
    public enum BrowserTheme
    {
        Light = 0,
        Dark = 1,
        Device = 2
    }
}
