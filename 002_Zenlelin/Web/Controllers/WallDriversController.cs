using System.Threading.Tasks;
using System.Web.Http;

namespace Zenlelin.Web.Controllers
{
    [Authorize]
    [RoutePrefix("api/WallDrivers")]
    public class WallDriversController : ApiController
    {
        private readonly ServiceFactory _services = new ServiceFactory();

        [HttpPost]
        [Route("StartWallsApplicationNameRecognition")]
        public async Task<IHttpActionResult> StartWallsApplicationNameRecognition(string physicalAddress)
        {
            await _services.WallDriversService.StartWallsApplicationNameRecognitionAsync(physicalAddress);
            return Ok();
        }
    }
}
