/*
 * Declares asynchronous remote desktop input: connecting for streaming, cursor moves, clicks,
 * vertical and horizontal scrolls, key presses with a ShortcutKey, click-hold movement, and
 * disconnecting.
 */
using Zenlelin.Common.Domain.Models.RemoteDesktopModels;
using Zenlelin.Services.Interfaces.Dtos;
using System.Threading.Tasks;

namespace Zenlelin.Services.Interfaces
{
    public interface IRemoteControlService
    {
        Task ConnectToDesktopForStreaming(ConnectToRemoteDesktopInput input);
        /// <summary>
        /// Only this method and DisconnectFromRemoteDesktop take a monitorHandler argument.
        /// </summary>
        Task SetCursorPosition(CursorPoint cursorPoint, string monitorHandler);
        Task ClickEventForRemoteDesktop(ClickPoint clickPoint);
        Task ScrollEventForRemoteDesktop(int scrollAmount);
        Task ScrollEventForRemoteDesktopHorizontal(int scrollAmount);
        Task KeyPressForRemoteDesktop(int keyCode, ShortcutKey shortcutKey);
        Task DisconnectFromRemoteDesktop(string monitorHandler);
        Task MouseClickHoldMovement(MouseClickHoldMovementInput input);
    }
}
