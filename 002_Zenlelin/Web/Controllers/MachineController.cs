using System.Threading.Tasks;
using System.Web.Http;
using Zenlelin.Services.Interfaces;

namespace Zenlelin.Web.Controllers
{
    [Authorize]
    [RoutePrefix("api/Machine")]
    public class MachineController : ApiController
    {
        private readonly ServiceFactory _services = new ServiceFactory();

        [HttpGet]
        [Route("GetSynchDataAsync/{physicalAddress}")]
        public async Task<IHttpActionResult> GetSynchDataAsync(string physicalAddress)
        {
            return Ok(await _services.MachineService.GetSynchDataAsync(physicalAddress));
        }
    }
}
