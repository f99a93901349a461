using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web.Http;
using Zenlelin.Domain.Core.ViewModels.MachineViewModels;
using Zenlelin.Domain.Core.ViewModels.ScheduleViewModels;

namespace Zenlelin.Web.Controllers
{
    /// <summary>The agent's answers to the client service's requests, and its installer.</summary>
    [Authorize]
    [RoutePrefix("api/Client/ClientService")]
    public class ClientController : ApiController
    {
        private readonly ServiceFactory _services = new ServiceFactory();

        [HttpPost]
        [Route("notify-web-client-with-connected-device")]
        public async Task<IHttpActionResult> NotifyWebClientWithConnectedDevice(string machineAddress)
        {
            await _services.ClientService.NotifyWebClientWithConnectedDeviceAsync(machineAddress);
            return Ok();
        }

        [HttpPost]
        [Route("GetMachineData/{contextId}")]
        public async Task<IHttpActionResult> GetMachineData(string contextId, [FromBody] MachineData data)
        {
            await _services.ClientService.GetDesktopDataAsync(data, contextId);
            return Ok();
        }

        [HttpPost]
        [Route("GetScheduleData/{contextId}")]
        public async Task<IHttpActionResult> GetScheduleData(string contextId, [FromBody] ScheduleData data)
        {
            await _services.ClientService.GetScheduleDataAsync(data, contextId);
            return Ok();
        }

        [HttpPost]
        [Route("notify-web-client-with-update-percentage")]
        public async Task<IHttpActionResult> NotifyWebClientWithUpdatePercentage(string macAddress, int percentage)
        {
            await _services.ClientService.NotifyWebClientWithUpdatePercentage(macAddress, percentage);
            return Ok();
        }

        [HttpGet]
        [Route("Download-client")]
        public HttpResponseMessage DownloadClient()
        {
            var response = new HttpResponseMessage(HttpStatusCode.OK) { Content = new StreamContent(_services.ClientService.DownloadClient()) };
            response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            return response;
        }
    }
}
