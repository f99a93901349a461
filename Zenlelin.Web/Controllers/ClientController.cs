using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web.Http;
using Zenlelin.Domain.Core.Enumerations;
using Zenlelin.Domain.Core.ViewModels.AndroidViewModels;
using Zenlelin.Domain.Core.ViewModels.MachineViewModels;
using Zenlelin.Domain.Core.ViewModels.ScheduleViewModels;

namespace Zenlelin.Web.Controllers
{
    /// <summary>
    /// The class-level [Authorize] covers every action, including the ClientService routes.
    /// </summary>
    [Authorize]
    [RoutePrefix("api/Client")]
    public class ClientController : ApiController
    {
        private readonly ServiceFactory _services = new ServiceFactory();

        /// <summary>
        /// A leading ~ ignores the api/Client prefix, so the full path is spelled out. The
        /// ClientService segment is part of what callers must request.
        /// </summary>
        [HttpPost]
        [Route("~/api/Client/ClientService/notify-web-client-with-connected-device")]
        public async Task<IHttpActionResult> NotifyWebClientWithConnectedDevice(string machineAddress)
        {
            await _services.ClientService.NotifyWebClientWithConnectedDeviceAsync(machineAddress);
            return Ok();
        }

        /// <summary>
        /// contextId comes from the URL segment and data from the JSON body. The service takes them
        /// in (data, contextId) order.
        /// </summary>
        [HttpPost]
        [Route("~/api/Client/ClientService/GetMachineData/{contextId}")]
        public async Task<IHttpActionResult> GetMachineData(string contextId, [FromBody] MachineData data)
        {
            await _services.ClientService.GetDesktopDataAsync(data, contextId);
            return Ok();
        }

        [HttpPost]
        [Route("~/api/Client/ClientService/GetScheduleData/{contextId}")]
        public async Task<IHttpActionResult> GetScheduleData(string contextId, [FromBody] ScheduleData data)
        {
            await _services.ClientService.GetScheduleDataAsync(data, contextId);
            return Ok();
        }

        [HttpPost]
        [Route("~/api/Client/ClientService/notify-web-client-with-update-percentage")]
        public async Task<IHttpActionResult> NotifyWebClientWithUpdatePercentage(string macAddress, int percentage)
        {
            await _services.ClientService.NotifyWebClientWithUpdatePercentage(macAddress, percentage);
            return Ok();
        }

        [HttpGet]
        [Route("~/api/Client/ClientService/Download-client")]
        public HttpResponseMessage DownloadClient()
        {
            // StreamContent disposes the stream with the response, so the service must return an
            // open stream that it does not dispose.
            var response = new HttpResponseMessage(HttpStatusCode.OK) { Content = new StreamContent(_services.ClientService.DownloadClient()) };
            // Marks the body as raw bytes so clients save the download as a file.
            response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            return response;
        }

        [HttpPost]
        [Route("Restart")]
        public async Task<IHttpActionResult> Restart([FromBody] IList<string> machineAddresses)
        {
            await _services.ClientService.RestartAsync(machineAddresses);
            return Ok();
        }

        [HttpPost]
        [Route("ShutDown")]
        public async Task<IHttpActionResult> ShutDown([FromBody] IList<string> machineAddresses)
        {
            await _services.ClientService.ShutDownAsync(machineAddresses);
            return Ok();
        }

        [HttpGet]
        [Route("GetAllMachineData")]
        public async Task<IHttpActionResult> GetAllMachineData()
        {
            return Ok(await _services.ClientService.GetAllMachineDataAsync());
        }

        [HttpPost]
        [Route("SetScheduleData")]
        public async Task<IHttpActionResult> SetScheduleData([FromBody] MachineScheduleViewModel scheduleViewModel)
        {
            await _services.ClientService.SetScheduleDataAsync(scheduleViewModel);
            return Ok();
        }

        /// <summary>
        /// logOutUsers defaults to true, so callers must send false to disconnect without logging
        /// users out.
        /// </summary>
        [HttpPost]
        [Route("Disconnect")]
        public async Task<IHttpActionResult> Disconnect([FromBody] IList<string> machineAddresses, bool logOutUsers = true)
        {
            await _services.ClientService.DisconnectAsync(machineAddresses, logOutUsers);
            return Ok();
        }

        [HttpPost]
        [Route("CleanByPhysicalAddresses")]
        public async Task<IHttpActionResult> CleanByPhysicalAddresses([FromBody] IList<string> machineAddresses)
        {
            await _services.ClientService.CleanByPhysicalAddressesAsync(machineAddresses);
            return Ok();
        }

        /// <summary>
        /// source comes from the query string, while the addresses are the JSON body.
        /// </summary>
        [HttpPost]
        [Route("UpdateClients")]
        public async Task<IHttpActionResult> UpdateClients([FromBody] IList<string> machineAddresses, string source)
        {
            await _services.ClientService.UpdateClientsAsync(machineAddresses, source);
            return Ok();
        }

        [HttpGet]
        [Route("DownloadAndroidClient")]
        public IHttpActionResult DownloadAndroidClient(string apkFileName)
        {
            // Status defaults to 200 and no Content-Type is set. apkFileName comes from the query
            // string.
            return ResponseMessage(new HttpResponseMessage { Content = new StreamContent(_services.ClientService.DownloadAndroidClient(apkFileName)) });
        }

        [HttpPost]
        [Route("UploadClientInstallerFile")]
        public async Task<IHttpActionResult> UploadClientInstallerFile()
        {
            await _services.ClientService.UploadClientInstallerFile();
            return Ok();
        }

        [HttpGet]
        [Route("GetServerVersion")]
        public IHttpActionResult GetServerVersion()
        {
            return Ok(_services.ClientService.GetServerVersion());
        }

        [HttpPost]
        [Route("NotifyWebClient")]
        public async Task<IHttpActionResult> NotifyWebClient(string message)
        {
            await _services.ClientService.NotifyWebClient(message);
            return Ok();
        }

        [HttpPost]
        [Route("DeleteInactiveMachines")]
        public async Task<IHttpActionResult> DeleteInactiveMachines([FromBody] IList<string> physicalAddresses)
        {
            await _services.ClientService.DeleteInactiveMachinesAsync(physicalAddresses);
            return Ok();
        }

        [HttpPost]
        [Route("RenameLocation")]
        public async Task<IHttpActionResult> RenameLocation(string machineAddress, string newLocationName)
        {
            await _services.ClientService.RenameLocationAsync(machineAddress, newLocationName);
            return Ok();
        }

        [HttpPost]
        [Route("EditLocation")]
        public async Task<IHttpActionResult> EditLocation([FromBody] EditLocationViewModel editLocationModel)
        {
            await _services.ClientService.EditLocationAsync(editLocationModel);
            return Ok();
        }

        /// <summary>
        /// Synchronous, so the request waits until ConnectDevice returns.
        /// </summary>
        [HttpPost]
        [Route("ConnectDevice")]
        public IHttpActionResult ConnectDevice([FromBody] ConnectDeviceViewModel deviceViewModel)
        {
            _services.ClientService.ConnectDevice(deviceViewModel);
            return Ok();
        }

        /// <summary>
        /// screenRotationMode binds from the query string by enum member name or number.
        /// </summary>
        [HttpPost]
        [Route("RotateScreen")]
        public async Task<IHttpActionResult> RotateScreen(string machineAddress, ScreenRotationMode screenRotationMode)
        {
            await _services.ClientService.RotateScreenAsync(machineAddress, screenRotationMode);
            return Ok();
        }

        [HttpPost]
        [Route("SetIpAddress")]
        public async Task<IHttpActionResult> SetIpAddress(string machineAddress, string ipAddress)
        {
            await _services.ClientService.SetIpAddressAsync(machineAddress, ipAddress);
            return Ok();
        }

        /// <summary>
        /// Only the addresses may come from the body, so androidMode is read from the query string.
        /// </summary>
        [HttpPost]
        [Route("ChangeAndroidMode")]
        public async Task<IHttpActionResult> ChangeAndroidMode([FromBody] IList<string> machineAddresses, AndroidMode androidMode)
        {
            await _services.ClientService.ChangeAndroidModeAsync(machineAddresses, androidMode);
            return Ok();
        }

        /// <summary>
        /// Synchronous and sends an empty 200. No log content is written to this response.
        /// </summary>
        [HttpPost]
        [Route("DownloadLogsFromAllMachines")]
        public IHttpActionResult DownloadLogsFromAllMachines([FromBody] List<string> physicalAddresses)
        {
            _services.ClientService.DownloadLogsFromAllMachines(physicalAddresses);
            return Ok();
        }
    }
}
