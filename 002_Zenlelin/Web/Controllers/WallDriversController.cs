using System.Threading.Tasks;
using System.Web.Http;

namespace Zenlelin.Web.Controllers
{
    [Authorize]
    [RoutePrefix("api/walls/wall-drivers")]
    public class WallDriversController : ApiController
    {
        private readonly ServiceFactory _services = new ServiceFactory();

        [HttpGet]
        [Route("notify-user-with-application-name/{userId}")]
        public async Task<IHttpActionResult> NotifyUserWithApplicationName(string userId, string applicationName)
        {
            await _services.WallDriversService.NotifyUserWithApplicationNameAsync(applicationName, userId);
            return Ok();
        }

        [HttpGet]
        [Route("notify-user-osbase-state/{userId}")]
        public async Task<IHttpActionResult> NotifyUserOSBaseState(string userId, bool isRunning)
        {
            await _services.WallDriversService.NotifyUserOSBaseStateAsync(userId, isRunning);
            return Ok();
        }
    }
}
