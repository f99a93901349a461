using System.Collections.Concurrent;
using System.Reflection;
using System.Security.Claims;
using System.Threading.Tasks;
using log4net;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using Zenlelin.Domain.Core.Constants.Web;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Services.Business;
using Zenlelin.Web;

namespace Zenlelin.RealtimeGatewayHub.SignalR
{
    /// <summary>
    /// The hub the agents and the web users connect to. Agents register their machine and join its
    /// group (its physical address) and "Desktop"; web users join "Web" and their own user-id group,
    /// the groups the services send to.
    /// </summary>
    [HubName(WebConstants.GatewayHubName)]
    public class GatewayHub : Hub
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>The machine each agent connection registered: connection id to physical address.</summary>
        private static readonly ConcurrentDictionary<string, string> Machines = new ConcurrentDictionary<string, string>();

        public override async Task OnConnected()
        {
            var identity = Context.User?.Identity as ClaimsIdentity;
            if (identity != null && identity.IsAuthenticated &&
                identity.FindFirst(ClaimTypes.AuthenticationMethod)?.Value == WebConstants.GatewayTokenEndpoint)
            {
                await Groups.Add(Context.ConnectionId, WebConstants.SignalRWebConnectionsGroupName);
                await Groups.Add(Context.ConnectionId, identity.FindFirst(ClaimsKeysConstants.UserIdentifier).Value);
            }
            await base.OnConnected();
        }

        public override Task OnDisconnected(bool stopCalled)
        {
            Machines.TryRemove(Context.ConnectionId, out _);
            return base.OnDisconnected(stopCalled);
        }

        /// <summary>
        /// Records the agent's machine and its monitors for the signed-in user and joins the
        /// connection to the machine's group and "Desktop".
        /// </summary>
        [Authorize]
        public async Task RegisterToDesktopMachineGroup(Machine machine)
        {
            // Built while the request is current: the services read HttpContext.Current.
            var services = new ServiceFactory();
            _log.Info($"RegisterToDesktopMachineGroup - {machine.PhysicalAddress} ({machine.Title}, {machine.IpAddress}, {machine.Version})");
            await services.MonitorService.RegisterNewMonitorsAsync(machine);
            await services.UnitOfWork.MachinesRepository.RefreshAsync(machine);
            Machines[Context.ConnectionId] = machine.PhysicalAddress;
            await Groups.Add(Context.ConnectionId, machine.PhysicalAddress);
            await Groups.Add(Context.ConnectionId, WebConstants.SignalRDesktopConnectionsGroupName);
        }

        /// <summary>Joins a not yet registered agent to the group named by its pairing code.</summary>
        public Task RegisterToTemporaryGroup(string key)
        {
            return Groups.Add(Context.ConnectionId, key);
        }

        /// <summary>
        /// Asks the machine's agent for its local launchers; it posts them for this connection,
        /// which gets them as LocalDataFetched.
        /// </summary>
        [Authorize]
        public Task FetchLocalData(string physicalAddress)
        {
            return Clients.Group(physicalAddress).FetchLocalData(Context.ConnectionId);
        }

        public Task RemoteControlStreaming(string monitorHandler, string image)
        {
            return Viewer().RemoteControlStreaming(monitorHandler, image);
        }

        public Task SendRemoteControlScaling(string monitorHandler, double scaleX, double scaleY)
        {
            return Viewer().SendRemoteControlScaling(monitorHandler, scaleX, scaleY);
        }

        public Task RemoteControlSessionDisconnect(string monitorHandler)
        {
            return Viewer().RemoteControlSessionDisconnect(monitorHandler);
        }

        /// <summary>
        /// The web user whose remote control session is open on this agent's machine; the agent's
        /// own user when none is.
        /// </summary>
        private dynamic Viewer()
        {
            Machines.TryGetValue(Context.ConnectionId, out var physicalAddress);
            var userId = RemoteControlService.GetViewer(physicalAddress)
                ?? ((ClaimsIdentity)Context.User.Identity).FindFirst(ClaimsKeysConstants.UserIdentifier)?.Value;
            return Clients.Group(userId ?? "");
        }
    }
}
