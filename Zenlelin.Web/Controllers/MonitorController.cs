using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web.Http;
using Zenlelin.Domain.Core.Common.MonitorKey;
using Zenlelin.Common.Domain.Models.MonitorModels;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.ViewModels.MonitorViewModels;

namespace Zenlelin.Web.Controllers
{
    [Authorize]
    [RoutePrefix("api/Monitor")]
    public class MonitorController : ApiController
    {
        private readonly ServiceFactory _services = new ServiceFactory();

        /// <summary>
        /// The whole Machine entity is bound from the body and handed over without checks here.
        /// </summary>
        [HttpPost]
        [Route("RegisterMonitors")]
        public async Task<IHttpActionResult> RegisterMonitors([FromBody] Machine machine)
        {
            await _services.MonitorService.RegisterNewMonitorsAsync(machine);
            return Ok();
        }

        /// <summary>
        /// Takes the same body as AssignPlaylistToMonitors below. The two differ only in the
        /// service call that follows.
        /// </summary>
        [HttpPost]
        [Route("AssignPlaylistToMonitorsAndPlay")]
        public async Task<IHttpActionResult> AssignPlaylistToMonitorsAndPlay([FromBody] PluralAssignment assignments)
        {
            await _services.MonitorService.AssignPlaylistToMonitorsAndPlayAsync(assignments);
            return Ok();
        }

        [HttpPost]
        [Route("AssignPlaylistToMonitors")]
        public async Task<IHttpActionResult> AssignPlaylistToMonitors([FromBody] PluralAssignment assignments)
        {
            await _services.MonitorService.AssignPlaylistToMonitorsAsync(assignments);
            return Ok();
        }

        /// <summary>
        /// isShortModel is false when the query omits it.
        /// </summary>
        [HttpGet]
        [Route("GetActiveMonitorsByUser")]
        public async Task<IHttpActionResult> GetActiveMonitorsByUser(bool isShortModel = false)
        {
            return Ok(await _services.MonitorService.GetActiveMonitorsByUserAsync(isShortModel));
        }

        [HttpGet]
        [Route("GetMonitorsByCurrentUser")]
        public async Task<IHttpActionResult> GetMonitorsByCurrentUser()
        {
            return Ok(await _services.MonitorService.GetMonitorsByCurrentUserAsync());
        }

        [HttpGet]
        [Route("GetMonitorByHandler")]
        public async Task<IHttpActionResult> GetMonitorByHandler(string physicalAddress, string handler)
        {
            return Ok(await _services.MonitorService.GetMonitorByHandlerAsync(physicalAddress, handler));
        }

        [HttpPost]
        [Route("UpdateMonitorStartOptions")]
        public async Task<IHttpActionResult> UpdateMonitorStartOptions([FromBody] List<UpdateMonitorStartOptionsViewModel> model)
        {
            await _services.MonitorService.UpdateMonitorStartOptionsAsync(model);
            return Ok();
        }

        [HttpPost]
        [Route("UpdateMonitorProfile")]
        public async Task<IHttpActionResult> UpdateMonitorProfile([FromBody] UpdateMonitorProfileViewModel updateMonitorProfile)
        {
            await _services.MonitorService.UpdateMonitorProfileAsync(updateMonitorProfile);
            return Ok();
        }

        [HttpPost]
        [Route("UpdateMonitorTitle")]
        public async Task<IHttpActionResult> UpdateMonitorTitle([FromBody] UpdateMonitorTitleViewModel model)
        {
            await _services.MonitorService.UpdateMonitorTitleAsync(model);
            return Ok();
        }

        /// <summary>
        /// The keys come from the body. showScreenNameOnly has no default and must appear in the
        /// query.
        /// </summary>
        [HttpPost]
        [Route("EnableIdentifyScreens")]
        public async Task<IHttpActionResult> EnableIdentifyScreens([FromBody] MonitorKey[] uncheckedKeys, bool showScreenNameOnly)
        {
            await _services.MonitorService.EnableIdentifyScreensAsync(uncheckedKeys, showScreenNameOnly);
            return Ok();
        }

        [HttpPost]
        [Route("DisableIdentifyScreens")]
        public async Task<IHttpActionResult> DisableIdentifyScreens()
        {
            await _services.MonitorService.DisableIdentifyScreensAsync();
            return Ok();
        }

        /// <summary>
        /// The flag is true when absent, so a caller must send false explicitly to turn it off.
        /// </summary>
        [HttpPost]
        [Route("ChangeImageResolution")]
        public async Task<IHttpActionResult> ChangeImageResolution([FromBody] UpdateMonitorImageResolutionViewModel model, bool isToDecreaseResolutionForScreensExceptFullScreen = true)
        {
            await _services.MonitorService.ChangeImageResolutionAsync(model, isToDecreaseResolutionForScreensExceptFullScreen);
            return Ok();
        }

        /// <summary>
        /// Takes any sequence from the body. An empty array reaches the service as an empty
        /// sequence.
        /// </summary>
        [HttpPost]
        [Route("ResetImageResolution")]
        public async Task<IHttpActionResult> ResetImageResolution([FromBody] IEnumerable<ResetMonitorImageResolutionViewModel> models)
        {
            await _services.MonitorService.ResetImageResolutionAsync(models);
            return Ok();
        }

        /// <summary>
        /// isFromDashboard is false unless the query sets it.
        /// </summary>
        [HttpPost]
        [Route("ConnectedToWebMonitorGroup")]
        public async Task<IHttpActionResult> ConnectedToWebMonitorGroup([FromBody] List<string> machineAddresses, bool isFromDashboard = false)
        {
            await _services.MonitorService.ConnectedToWebMonitorGroupAsync(machineAddresses, isFromDashboard);
            return Ok();
        }

        [HttpGet]
        [Route("GetFullscreen")]
        public async Task<IHttpActionResult> GetFullscreen()
        {
            return Ok(await _services.MonitorService.GetFullscreenAsync());
        }

        [HttpGet]
        [Route("GetAvailableUserMonitors")]
        public async Task<IHttpActionResult> GetAvailableUserMonitors(string userId)
        {
            return Ok(await _services.MonitorService.GetAvailableUserMonitorsAsync(userId));
        }

        [HttpPost]
        [Route("SetFullscreenParameters")]
        public async Task<IHttpActionResult> SetFullscreenParameters([FromBody] SetFullscreenParametersViewModel model)
        {
            await _services.MonitorService.SetFullscreenParametersAsync(model);
            return Ok();
        }

        /// <summary>
        /// Unlike SetFullscreenParameters, this action returns the service result to the caller.
        /// </summary>
        [HttpPost]
        [Route("SetAnonymous")]
        public async Task<IHttpActionResult> SetAnonymous([FromBody] SetFullscreenAnonymousViewModel model)
        {
            return Ok(await _services.MonitorService.SetAnonymousAsync(model));
        }

        [HttpGet]
        [Route("GetAnonymousAllowed")]
        public async Task<IHttpActionResult> GetAnonymousAllowed(string physicalAddress, string handler)
        {
            return Ok(await _services.MonitorService.GetAnonymousAllowedAsync(physicalAddress, handler));
        }

        /// <summary>
        /// The route name is hyphenated, unlike the rest of this controller, and the service result
        /// is returned.
        /// </summary>
        [HttpPost]
        [Route("add-actual-monitors")]
        public async Task<IHttpActionResult> AddActualMonitors([FromBody] IEnumerable<AddActualMonitorsInput> input)
        {
            return Ok(await _services.MonitorService.AddActualMonitors(input));
        }
    }
}
