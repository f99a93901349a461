using System;
using AldeLix.DraroLio.ScreenManager;
using AldeLix.DraroLio.Util;
using Xunit;

namespace Backend.Tests.Agent
{
    /// <summary>
    /// A job of the agent that runs through the user32 stand-in beside the tests.
    /// </summary>
    public class WindowsStandInTests
    {
        [Fact]
        public void FocusingAScreenPutsTheCursorBackWhereItWas()
        {
            Win32ApiHelper.SetCursorPos(640, 360);

            ScreenManager.FocusOnTheScreen(IntPtr.Zero, 0);

            Win32ApiHelper.GetCursorPos(out var point);
            Assert.Equal(640, point.x);
            Assert.Equal(360, point.y);
        }
    }
}
