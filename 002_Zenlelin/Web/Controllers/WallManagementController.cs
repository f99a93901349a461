using System.Threading.Tasks;
using System.Web.Http;

namespace Zenlelin.Web.Controllers
{
    [Authorize]
    [RoutePrefix("api/walls/wall-management")]
    public class WallManagementController : ApiController
    {
        private readonly ServiceFactory _services = new ServiceFactory();

        [HttpGet]
        [Route("notify-user-with-client-rights/{userId}")]
        public async Task<IHttpActionResult> NotifyUserWithClientRights(string userId, bool isRunningAsAdmin)
        {
            await _services.WallManagementService.NotifyUserIsRunningAsAdminAsync(userId, isRunningAsAdmin);
            return Ok();
        }

        [HttpGet]
        [Route("notify-user-with-client-availability/{userId}")]
        public async Task<IHttpActionResult> NotifyUserWithClientAvailability(string userId, bool isContentRunning)
        {
            await _services.WallManagementService.NotifyUserIsClientReadyToUsageAsync(userId, isContentRunning);
            return Ok();
        }

        [HttpGet]
        [Route("notify-user-with-restarting-status/{userId}")]
        public async Task<IHttpActionResult> NotifyUserWithRestartingStatus(string userId, bool isRestarted)
        {
            await _services.WallManagementService.NotifyUserIsClientRestartedAsync(userId, isRestarted);
            return Ok();
        }
    }
}
