using System.Threading.Tasks;
using System.Web.Http;
using Zenlelin.Domain.Core.ViewModels.LicenseViewModels;

namespace Zenlelin.Web.Controllers
{
    [Authorize]
    [RoutePrefix("api/License")]
    public class LicenseController : ApiController
    {
        private readonly ServiceFactory _services = new ServiceFactory();

        /// <summary>
        /// dateFromWeb is true when the query omits it.
        /// </summary>
        [HttpGet]
        [Route("GetLicenseStatus")]
        public async Task<IHttpActionResult> GetLicenseStatus(bool dateFromWeb = true)
        {
            return Ok(await _services.LicenseService.GetLicenseStatusAsync(dateFromWeb));
        }

        [HttpPost]
        [Route("EvaluationRestriction")]
        public async Task<IHttpActionResult> EvaluationRestriction()
        {
            await _services.LicenseService.EvaluationRestrictionAsync();
            return Ok();
        }

        [HttpPost]
        [Route("ActivateLicenseByKey")]
        public async Task<IHttpActionResult> ActivateLicenseByKey(string licenseKey)
        {
            return Ok(await _services.LicenseService.ActivateLicenseByKeyAsync(licenseKey));
        }

        /// <summary>
        /// No parameter binds the request content, so the action leaves it unread and returns only
        /// what the service gives back.
        /// </summary>
        [HttpPost]
        [Route("ActivateLicenseByFile")]
        public IHttpActionResult ActivateLicenseByFile()
        {
            return Ok(_services.LicenseService.ActivateLicenseByFile());
        }

        /// <summary>
        /// A request with no body binds requestModel to null, and that null is passed to the
        /// service as it is.
        /// </summary>
        [HttpPost]
        [Route("GenerateLicenseRequest")]
        public IHttpActionResult GenerateLicenseRequest([FromBody] CreateLicenseRequestViewModel requestModel)
        {
            return Ok(_services.LicenseService.GenerateLicenseRequest(requestModel));
        }

        [HttpGet]
        [Route("GetLicenseInfo")]
        public IHttpActionResult GetLicenseInfo()
        {
            return Ok(_services.LicenseService.GetLicenseInfo());
        }

        [HttpGet]
        [Route("GetAllowedFeatures")]
        public IHttpActionResult GetAllowedFeatures()
        {
            return Ok(_services.LicenseService.GetAllowedFeatures());
        }
    }
}
