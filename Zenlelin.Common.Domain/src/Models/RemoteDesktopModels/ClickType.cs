/*
 * Click kinds; Click is 0, so an unset value reads Click.
 */
namespace Zenlelin.Common.Domain.Models.RemoteDesktopModels
{
    public enum ClickType
    {
        Click,
        DoubleClick,
        RightClick,
    }
}
