using System.Collections.Concurrent;
using System.Reflection;
using System.Threading.Tasks;
using log4net;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using Zenlelin.Common.Domain.Models.RemoteDesktopModels;
using Zenlelin.Domain.Core.Constants.Desktop;
using Zenlelin.Domain.Core.Constants.Web;
using Zenlelin.Domain.Core.Exceptions;
using Zenlelin.Infrastructure.Interfaces;
using Zenlelin.Services.Interfaces;
using Zenlelin.Services.Interfaces.Dtos;

namespace Zenlelin.Services.Business
{
    /// <summary>
    /// Sends a web user's remote desktop input to the agent's machine group, under the names the
    /// agent listens for. The machine a user's session is open on is remembered from
    /// ConnectToDesktopForStreaming, since the later calls do not name it.
    /// </summary>
    public class RemoteControlService : IRemoteControlService
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>The open session of each web user: user id to monitor.</summary>
        private static readonly ConcurrentDictionary<string, Zenlelin.Domain.Core.Common.MonitorKey.MonitorKey> Sessions =
            new ConcurrentDictionary<string, Zenlelin.Domain.Core.Common.MonitorKey.MonitorKey>();

        /// <summary>The web user watching each machine: physical address to user id.</summary>
        private static readonly ConcurrentDictionary<string, string> Viewers = new ConcurrentDictionary<string, string>();

        private readonly IHubContext _gatewayHubContext;
        private readonly ICurrentUserDataService _currentUserDataService;
        private readonly IUnitOfWork _unitOfWork;

        public RemoteControlService(IHubContext gatewayHubContext, ICurrentUserDataService currentUserDataService, IUnitOfWork unitOfWork)
        {
            _gatewayHubContext = gatewayHubContext;
            _currentUserDataService = currentUserDataService;
            _unitOfWork = unitOfWork;
        }

        /// <summary>The web user whose session is open on the machine; null when none is.</summary>
        public static string GetViewer(string physicalAddress)
        {
            // ConcurrentDictionary throws on a null key, hence the guard.
            return physicalAddress != null && Viewers.TryGetValue(physicalAddress, out var userId) ? userId : null;
        }

        public async Task ConnectToDesktopForStreaming(ConnectToRemoteDesktopInput input)
        {
            var userId = _currentUserDataService.UserId.Value;
            var address = input.MonitorKey.MachinePhysicalAddress;
            // Access is checked before anything is recorded, so a refused user leaves no session
            // or viewer behind.
            if (!await _unitOfWork.MachinesRepository.CheckUserMachineAccessAsync(userId, address))
            {
                throw new AccessRestrictedException(ExceptionMessagesWebConstants.NoAccessToScreen);
            }
            _log.Info($"ConnectToDesktopForStreaming - user {userId} on {address} screen {input.MonitorKey.MonitorHandler}");
            // Both maps are static, so sessions outlive this instance and are shared by every
            // request. A second user connecting to the same machine replaces the first as its
            // viewer.
            Sessions[userId] = input.MonitorKey;
            Viewers[address] = userId;
            // The final flag starts remote control; DisconnectFromRemoteDesktop sends the same
            // message with false and a zero show area to end it.
            await Machine().Invoke(SignalRApiConstants.ConnectToDesktopForRemoteControl, input.MonitorKey.MonitorHandler, input.ShowAreaHeight, input.ShowAreaWidth, true);
        }

        public Task SetCursorPosition(CursorPoint cursorPoint, string monitorHandler)
        {
            return Machine().Invoke(SignalRApiConstants.SetCursorPosition, cursorPoint.XMousePos, cursorPoint.YMousePos, cursorPoint.IsHold, monitorHandler);
        }

        public Task ClickEventForRemoteDesktop(ClickPoint clickPoint)
        {
            return Machine().Invoke(SignalRApiConstants.SetClickEvent, clickPoint.ClickType, clickPoint.XMousePos, clickPoint.YMousePos);
        }

        public Task ScrollEventForRemoteDesktop(int scrollAmount)
        {
            return Machine().Invoke(SignalRApiConstants.SetScrollEvent, scrollAmount);
        }

        public Task ScrollEventForRemoteDesktopHorizontal(int scrollAmount)
        {
            return Machine().Invoke(SignalRApiConstants.SetScrollEventHorizontal, scrollAmount);
        }

        public Task KeyPressForRemoteDesktop(int keyCode, ShortcutKey shortcutKey)
        {
            return Machine().Invoke(SignalRApiConstants.SetKeyCode, keyCode, shortcutKey);
        }

        public async Task DisconnectFromRemoteDesktop(string monitorHandler)
        {
            var userId = _currentUserDataService.UserId.Value;
            // Only a user with an open session sends the stop; without one this does nothing. The
            // screen handle sent is the caller's, not the one stored at connect.
            if (Sessions.TryRemove(userId, out var monitorKey))
            {
                Viewers.TryRemove(monitorKey.MachinePhysicalAddress, out _);
                await ((IClientProxy)_gatewayHubContext.Clients.Group(monitorKey.MachinePhysicalAddress))
                    .Invoke(SignalRApiConstants.ConnectToDesktopForRemoteControl, monitorHandler, 0, 0, false);
            }
        }

        public Task MouseClickHoldMovement(MouseClickHoldMovementInput input)
        {
            // The screen comes from the stored session, not from the input.
            return SetCursorPosition(new CursorPoint { IsHold = input.IsHold, XMousePos = input.XPos, YMousePos = input.YPos },
                Session().MonitorHandler);
        }

        private Zenlelin.Domain.Core.Common.MonitorKey.MonitorKey Session()
        {
            // Every input call goes through here, so a user who has not connected, or has already
            // disconnected, gets AccessRestrictedException and nothing reaches the machine.
            return Sessions.TryGetValue(_currentUserDataService.UserId.Value, out var monitorKey)
                ? monitorKey
                : throw new AccessRestrictedException(ExceptionMessagesWebConstants.NoAccessToScreen);
        }

        /// <summary>The machine group of the current user's open session.</summary>
        private IClientProxy Machine()
        {
            // Machine groups are named by physical address.
            return (IClientProxy)_gatewayHubContext.Clients.Group(Session().MachinePhysicalAddress);
        }
    }
}
