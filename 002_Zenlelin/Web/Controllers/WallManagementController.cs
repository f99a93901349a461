using System.Threading.Tasks;
using System.Web.Http;

namespace Zenlelin.Web.Controllers
{
    [Authorize]
    [RoutePrefix("api/WallManagement")]
    public class WallManagementController : ApiController
    {
        private readonly ServiceFactory _services = new ServiceFactory();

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
            await _services.WallManagementService.ResetAsync(physicalAddress);
            return Ok();
        }
    }
}
