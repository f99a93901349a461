using System;
using System.Threading.Tasks;
using System.Web.Http;
using Zenlelin.Domain.Core.Common.MonitorKey;
using Zenlelin.Domain.Core.Enumerations;
using Zenlelin.Domain.Core.ViewModels.MonitorControlViewModels;
using Zenlelin.Domain.Core.ViewModels.PlaylistViewModels;

namespace Zenlelin.Web.Controllers
{
    /// <summary>
    /// Every action here requires an authenticated caller. Global.asax hands each request to
    /// BearerTokens.Authenticate before the action runs.
    /// </summary>
    [Authorize]
    [RoutePrefix("api/Player")]
    public class PlayerController : ApiController
    {
        /// <summary>
        /// Web API creates a controller for each request, so each request gets its own
        /// ServiceFactory. Nothing held in it lasts beyond that request.
        /// </summary>
        private readonly ServiceFactory _services = new ServiceFactory();

        [HttpPost]
        [Route("RequestScreensRefresh")]
        public IHttpActionResult RequestScreensRefresh(string user)
        {
            // This service call is synchronous, so it is not awaited. user is read from the query
            // string.
            _services.PlayerService.RequestScreensRefresh(user);
            return Ok();
        }

        [HttpPost]
        [Route("PlayBackward")]
        public async Task<IHttpActionResult> PlayBackward([FromBody] MonitorKey monitorKey)
        {
            // If the service throws, Ok() is skipped. The global filter turns ArgumentException
            // and domain exceptions into 400, and anything else gets Web API's default error.
            await _services.PlayerService.PlayBackward(monitorKey);
            return Ok();
        }

        /// <summary>
        /// apiKey is optional in the query string. When it is absent, the service receives null.
        /// </summary>
        [HttpPost]
        [Route("PlayForward")]
        public async Task<IHttpActionResult> PlayForward([FromBody] MonitorKey monitorKey, string apiKey = null)
        {
            await _services.PlayerService.PlayForward(monitorKey, apiKey);
            return Ok();
        }

        [HttpPost]
        [Route("PlayForwardFromButton")]
        public async Task<IHttpActionResult> PlayForwardFromButton(string machinePhysicalAddress, string monitorHandler, string apiKey)
        {
            await _services.PlayerService.PlayForwardFromButtonAsync(machinePhysicalAddress, monitorHandler, apiKey);
            return Ok();
        }

        [HttpPost]
        [Route("RefreshContent")]
        public async Task<IHttpActionResult> RefreshContent([FromBody] MonitorKey monitorKey)
        {
            await _services.PlayerService.RefreshContent(monitorKey);
            return Ok();
        }

        [HttpPost]
        [Route("StartAssignedPlaylist")]
        public async Task<IHttpActionResult> StartAssignedPlaylist([FromBody] MonitorKey[] keys, int delay = 0, int? monitorTagId = null, bool shouldWaitUntilAssigned = false, TimeSpan? timerInterval = null)
        {
            // The service takes the keys last, after the query options. timerInterval binds from
            // the query as hh:mm:ss, so "00:10:00" is ten minutes, and it stays null when absent.
            await _services.PlayerService.StartAssignedPlaylistAsync(delay, monitorTagId, shouldWaitUntilAssigned, timerInterval, keys);
            return Ok();
        }

        [HttpPost]
        [Route("StartPlaylist")]
        public async Task<IHttpActionResult> StartPlaylist([FromBody] StartPlaylistViewModel model)
        {
            await _services.PlayerService.StartPlaylist(model);
            return Ok();
        }

        [HttpPost]
        [Route("StartItemsOnMonitorFromButton")]
        public async Task<IHttpActionResult> StartItemsOnMonitorFromButton(string machinePhysicalAddress, string apiKey, bool startLeadItem)
        {
            await _services.PlayerService.StartItemsOnMonitorFromButtonAsync(machinePhysicalAddress, apiKey, startLeadItem);
            return Ok();
        }

        [HttpPost]
        [Route("StartItemsOnMonitorTagFromButton")]
        public async Task<IHttpActionResult> StartItemsOnMonitorTagFromButton(int monitorTagId, string apiKey, bool startLeadItem)
        {
            await _services.PlayerService.StartItemsOnMonitorTagFromButtonAsync(monitorTagId, apiKey, startLeadItem);
            return Ok();
        }

        [HttpPost]
        [Route("StopPlaylist")]
        public async Task<IHttpActionResult> StopPlaylist([FromBody] MonitorKey[] keys)
        {
            await _services.PlayerService.StopPlaylist(keys);
            return Ok();
        }

        [HttpPost]
        [Route("CleanMonitor")]
        public async Task<IHttpActionResult> CleanMonitor([FromBody] CleanViewModel monitor)
        {
            await _services.PlayerService.CleanMonitor(monitor);
            return Ok();
        }

        [HttpPost]
        [Route("StartPlaylistOnAllAssignedMonitors")]
        public async Task<IHttpActionResult> StartPlaylistOnAllAssignedMonitors(int playlistId)
        {
            await _services.PlayerService.StartPlaylistOnAllAssignedMonitors(playlistId);
            return Ok();
        }

        [HttpPost]
        [Route("StopPlaylistsOnAllAssignedMonitors")]
        public async Task<IHttpActionResult> StopPlaylistsOnAllAssignedMonitors([FromBody] System.Collections.Generic.IEnumerable<int> playlistsIds)
        {
            await _services.PlayerService.StopPlaylistsOnAllAssignedMonitorsAsync(playlistsIds);
            return Ok();
        }

        /// <summary>
        /// timerInterval and timerAction come from the query string and the keys from the body,
        /// because only one parameter per action can be read from the body.
        /// </summary>
        [HttpPost]
        [Route("HandleTimerOnPlaylist")]
        public async Task<IHttpActionResult> HandleTimerOnPlaylist(TimeSpan timerInterval, TimerAction timerAction, [FromBody] MonitorKey[] keys)
        {
            await _services.PlayerService.HandleTimerOnPlaylistAsync(timerInterval, timerAction, keys);
            return Ok();
        }
    }
}
