using System.Threading.Tasks;
using System.Web.Http;
using Zenlelin.Services.Interfaces.Walls;

namespace Zenlelin.Web.Controllers
{
    /// <summary>
    /// Uses OSBaseLicenseService like LicensesController. Every action here is a POST that takes
    /// one query value and returns no data.
    /// </summary>
    [Authorize]
    [RoutePrefix("api/OSBaseLicense")]
    public class OSBaseLicenseController : ApiController
    {
        private readonly ServiceFactory _services = new ServiceFactory();

        [HttpPost]
        [Route("GenerateOsBaseKeys")]
        public async Task<IHttpActionResult> GenerateOsBaseKeys(string physicalAddress)
        {
            await _services.OSBaseLicenseService.GenerateOsBaseKeysAsync(physicalAddress);
            return Ok();
        }

        [HttpPost]
        [Route("CallFrontEndToDownloadLicenseFile")]
        public async Task<IHttpActionResult> CallFrontEndToDownloadLicenseFile(string fileName)
        {
            await _services.OSBaseLicenseService.CallFrontEndToDownloadLicenseFileAsync(fileName);
            return Ok();
        }

        /// <summary>
        /// physicalAddress is the only input, and the activation result is not returned to the
        /// caller.
        /// </summary>
        [HttpPost]
        [Route("ActivateLicenseFile")]
        public async Task<IHttpActionResult> ActivateLicenseFile(string physicalAddress)
        {
            await _services.OSBaseLicenseService.ActivateLicenseFileAsync(physicalAddress);
            return Ok();
        }
    }
}
