using System.Threading.Tasks;
using System.Web.Http;

namespace Zenlelin.Web.Controllers
{
    /// <summary>
    /// There is no class-level [Authorize]. [AllowAnonymous] on Assign keeps it open even under a
    /// global authorization filter.
    /// </summary>
    [RoutePrefix("api/Android")]
    public class AndroidController : ApiController
    {
        private readonly ServiceFactory _services = new ServiceFactory();

        /// <summary>A machine not yet paired asks for its pairing session.</summary>
        [AllowAnonymous]
        [HttpGet]
        [Route("Assign")]
        public async Task<IHttpActionResult> Assign(string deviceId)
        {
            return Ok(await _services.AndroidService.Assign(deviceId));
        }
    }
}
