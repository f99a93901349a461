using System.Threading.Tasks;
using System.Web.Http;

namespace Zenlelin.Web.Controllers
{
    /// <summary>
    /// Each check returns 200 with no body when the service call returns. A refusal thrown as
    /// ArgumentException or a domain exception becomes 400 through the global filter.
    /// </summary>
    [Authorize]
    [RoutePrefix("api/Validation")]
    public class ValidationController : ApiController
    {
        private readonly ServiceFactory _services = new ServiceFactory();

        [HttpGet]
        [Route("ValidateMachineIsActive")]
        public IHttpActionResult ValidateMachineIsActive(string physicalAddress)
        {
            // Synchronous check; the machine's physical address comes from the query string.
            _services.ValidationService.ValidateMachineIsActive(physicalAddress);
            return Ok();
        }

        [HttpGet]
        [Route("ValidateIsPDFAssignerFeatureAllowed")]
        public IHttpActionResult ValidateIsPDFAssignerFeatureAllowed()
        {
            _services.ValidationService.ValidateIsPDFAssignerFeatureAllowed();
            return Ok();
        }

        /// <summary>
        /// dateFromWeb defaults to true and is passed to the service unchanged.
        /// </summary>
        [HttpGet]
        [Route("ValidateIsWallFeatureAllowed")]
        public async Task<IHttpActionResult> ValidateIsWallFeatureAllowed(bool dateFromWeb = true)
        {
            await _services.ValidationService.ValidateIsWallFeatureAllowed(dateFromWeb);
            return Ok();
        }

        [HttpGet]
        [Route("ValidateIsObsFeatureAllowed")]
        public async Task<IHttpActionResult> ValidateIsObsFeatureAllowed()
        {
            await _services.ValidationService.ValidateIsObsFeatureAllowed();
            return Ok();
        }

        [HttpGet]
        [Route("ValidateIsLinkFeatureAllowed")]
        public async Task<IHttpActionResult> ValidateIsLinkFeatureAllowed()
        {
            await _services.ValidationService.ValidateIsLinkFeatureAllowed();
            return Ok();
        }
    }
}
