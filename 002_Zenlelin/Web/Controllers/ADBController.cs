using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using Zenlelin.Domain.Core.RealtimeInteraction.Notifications;

namespace Zenlelin.Web.Controllers
{
    [Authorize]
    [RoutePrefix("api/ADB")]
    public class ADBController : ApiController
    {
        private readonly ServiceFactory _services = new ServiceFactory();

        [HttpPost]
        [Route("notify-user-adb")]
        public IHttpActionResult NotifyUserAdb([FromBody] AdbNotification notification)
        {
            _services.AdbService.NotifyUser(notification);
            return Ok();
        }

        [HttpGet]
        [Route("download-spacedesk-file")]
        public HttpResponseMessage DownloadSpacedeskFile(bool isLatestVersion)
        {
            var response = new HttpResponseMessage(HttpStatusCode.OK) { Content = new StreamContent(_services.AdbService.DownloadSpacedeskFile(isLatestVersion)) };
            response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            return response;
        }
    }
}
