using System.Threading.Tasks;
using System.Web.Http;

namespace Zenlelin.Web.Controllers
{
    [Authorize]
    [RoutePrefix("api/WallDrivers")]
    public class WallDriversController : ApiController
    {
        private readonly ServiceFactory _services = new ServiceFactory();

        /// <summary>
        /// The "~/" discards the api/WallDrivers prefix, so this route is
        /// api/walls/wall-drivers/... with userId in the path. It is a GET even though it sends a
        /// notification.
        /// </summary>
        [HttpGet]
        [Route("~/api/walls/wall-drivers/notify-user-with-application-name/{userId}")]
        public async Task<IHttpActionResult> NotifyUserWithApplicationName(string userId, string applicationName)
        {
            // The service takes the application name first and the user id second, the reverse of
            // this action's parameters.
            await _services.WallDriversService.NotifyUserWithApplicationNameAsync(applicationName, userId);
            return Ok();
        }

        [HttpGet]
        [Route("~/api/walls/wall-drivers/notify-user-osbase-state/{userId}")]
        public async Task<IHttpActionResult> NotifyUserOSBaseState(string userId, bool isRunning)
        {
            await _services.WallDriversService.NotifyUserOSBaseStateAsync(userId, isRunning);
            return Ok();
        }

        /// <summary>
        /// This action keeps the prefix: api/WallDrivers/StartWallsApplicationNameRecognition.
        /// </summary>
        [HttpPost]
        [Route("StartWallsApplicationNameRecognition")]
        public async Task<IHttpActionResult> StartWallsApplicationNameRecognition(string physicalAddress)
        {
            await _services.WallDriversService.StartWallsApplicationNameRecognitionAsync(physicalAddress);
            return Ok();
        }
    }
}
