using System.Threading.Tasks;
using System.Web.Http;

namespace Zenlelin.Web.Controllers
{
    [Authorize]
    [RoutePrefix("api/WallManagement")]
    public class WallManagementController : ApiController
    {
        private readonly ServiceFactory _services = new ServiceFactory();

        /// <summary>
        /// The "~/" overrides the prefix. The three notify GETs live under
        /// api/walls/wall-management, with userId in the path and the flag in the query string.
        /// </summary>
        [HttpGet]
        [Route("~/api/walls/wall-management/notify-user-with-client-rights/{userId}")]
        public async Task<IHttpActionResult> NotifyUserWithClientRights(string userId, bool isRunningAsAdmin)
        {
            // The route says client rights, but the call made is NotifyUserIsRunningAsAdminAsync.
            // The flag is passed unchanged.
            await _services.WallManagementService.NotifyUserIsRunningAsAdminAsync(userId, isRunningAsAdmin);
            return Ok();
        }

        [HttpGet]
        [Route("~/api/walls/wall-management/notify-user-with-client-availability/{userId}")]
        public async Task<IHttpActionResult> NotifyUserWithClientAvailability(string userId, bool isContentRunning)
        {
            // isContentRunning is forwarded as the client-ready flag.
            await _services.WallManagementService.NotifyUserIsClientReadyToUsageAsync(userId, isContentRunning);
            return Ok();
        }

        [HttpGet]
        [Route("~/api/walls/wall-management/notify-user-with-restarting-status/{userId}")]
        public async Task<IHttpActionResult> NotifyUserWithRestartingStatus(string userId, bool isRestarted)
        {
            await _services.WallManagementService.NotifyUserIsClientRestartedAsync(userId, isRestarted);
            return Ok();
        }

        /// <summary>
        /// The remaining actions keep the api/WallManagement prefix and take the machine's physical
        /// address from the query string.
        /// </summary>
        [HttpPost]
        [Route("TurnOnScreensIdentification")]
        public async Task<IHttpActionResult> TurnOnScreensIdentification(string physicalAddress)
        {
            await _services.WallManagementService.TurnOnScreensIdentificationAsync(physicalAddress);
            return Ok();
        }

        [HttpPost]
        [Route("TurnOffScreensIdentification")]
        public async Task<IHttpActionResult> TurnOffScreensIdentification(string physicalAddress)
        {
            await _services.WallManagementService.TurnOffScreensIdentificationAsync(physicalAddress);
            return Ok();
        }

        [HttpPost]
        [Route("RestartClientWithAdministratorRights")]
        public async Task<IHttpActionResult> RestartClientWithAdministratorRights(string physicalAddress)
        {
            await _services.WallManagementService.RestartClientWithAdministratorRightsAsync(physicalAddress);
            return Ok();
        }

        [HttpPost]
        [Route("StartDesktopClientRightsRecognition")]
        public async Task<IHttpActionResult> StartDesktopClientRightsRecognition(string physicalAddress)
        {
            await _services.WallManagementService.StartDesktopClientRightsRecognitionAsync(physicalAddress);
            return Ok();
        }

        [HttpPost]
        [Route("StartDesktopClientReadyForUsageValidation")]
        public async Task<IHttpActionResult> StartDesktopClientReadyForUsageValidation(string physicalAddress)
        {
            await _services.WallManagementService.StartDesktopClientReadyForUsageValidationAsync(physicalAddress);
            return Ok();
        }

        [HttpPost]
        [Route("Reset")]
        public async Task<IHttpActionResult> Reset(string physicalAddress)
        {
            // Like the others, Reset answers 200 only after the service call finishes.
            await _services.WallManagementService.ResetAsync(physicalAddress);
            return Ok();
        }
    }
}
