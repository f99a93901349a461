using System;

namespace AldeLix.DraroLio.Util
{
    /// <summary>
    /// nCmdShow values of ShowWindow.
    /// </summary>
    public enum ShowWindowCommands
    {
        SW_HIDE = 0,
        SW_MAXIMIZE = 3,
        ShowMaximized = 3,
        SW_SHOW = 5,
        SW_MINIMIZE = 6,
        SW_RESTORE = 9
    }

    /// <summary>
    /// uFlags values of SetWindowPos.
    /// </summary>
    [Flags]
    public enum SetWindowPosFlags
    {
        SWP_NOZORDER = 0x0004,
        SWP_SHOWWINDOW = 0x0040
    }

    /// <summary>
    /// hWndInsertAfter values of SetWindowPos.
    /// </summary>
    public enum WindowZPosition
    {
        HWND_TOP = 0
    }
}
