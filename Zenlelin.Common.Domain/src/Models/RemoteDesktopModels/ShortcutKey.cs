/*
 * Modifier combinations; NONE is 0, so an unset value means none.
 */
namespace Zenlelin.Common.Domain.Models.RemoteDesktopModels
{
    public enum ShortcutKey
    {
        NONE,

        SHIFT,

        CTRL,

        ALT,

        CTRL_SHIFT,

        ALT_SHIFT,
    }
}
