using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web.Http;
using Zenlelin.Domain.Core.ViewModels.WallsViewModels.OSBaseViewModels;

namespace Zenlelin.Web.Controllers
{
    /// <summary>
    /// This controller shares OSBaseLicenseService with OSBaseLicenseController but has its own
    /// prefix and hyphenated route names.
    /// </summary>
    [Authorize]
    [RoutePrefix("api/licenses")]
    public class LicensesController : ApiController
    {
        private readonly ServiceFactory _services = new ServiceFactory();

        [HttpPost]
        [Route("generate-osbase-license-keys-file")]
        public async Task<IHttpActionResult> GenerateOSBaseLicenseKeysFile([FromBody] GenerateOSBaseLicenseFileViewModel model)
        {
            return Ok(await _services.OSBaseLicenseService.GenerateOsBaseLicenseFileAsync(model));
        }

        /// <summary>
        /// fileName comes from the query string and reaches the service unchanged. The returned
        /// stream is disposed with the response.
        /// </summary>
        [HttpGet]
        [Route("download-osbase-file")]
        public HttpResponseMessage DownloadOSBaseFile(string fileName)
        {
            var response = new HttpResponseMessage(HttpStatusCode.OK) { Content = new StreamContent(_services.OSBaseLicenseService.DownloadOsBaseLicenseFile(fileName)) };
            response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            return response;
        }
    }
}
