using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web.Http;

namespace Zenlelin.Web.Controllers
{
    /// <summary>The playlist files agents download, and the log archives they upload.</summary>
    [Authorize]
    [RoutePrefix("api/File")]
    public class FileController : ApiController
    {
        private readonly ServiceFactory _services = new ServiceFactory();

        /// <summary>
        /// StreamContent takes the service's stream and disposes it with the response, so the
        /// service must return a non-null stream that is not shared.
        /// </summary>
        [HttpGet]
        [Route("GetFile/{fileId}")]
        public async Task<HttpResponseMessage> GetFile(string fileId)
        {
            var response = new HttpResponseMessage(HttpStatusCode.OK) { Content = new StreamContent(await _services.PlaylistService.GetFileAsync(fileId)) };
            response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            return response;
        }

        /// <summary>
        /// Nothing is bound from the request, so the service call alone decides what is saved.
        /// </summary>
        [HttpPost]
        [Route("DownloadLogs")]
        public IHttpActionResult DownloadLogs()
        {
            _services.ClientService.SaveMachineLogs();
            return Ok();
        }
    }
}
