using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web.Http;
using Zenlelin.Domain.Core.Enumerations;
using Zenlelin.Domain.Core.RealtimeInteraction.Notifications;
using Zenlelin.Domain.Core.ViewModels.AdbViewModels;

namespace Zenlelin.Web.Controllers
{
    /// <summary>
    /// Every action needs an authenticated caller, and [Authorize] without roles checks sign-in
    /// only. Simple parameters bind from the query string by name, so renaming one changes the key
    /// callers must send.
    /// </summary>
    [Authorize]
    [RoutePrefix("api/ADB")]
    public class ADBController : ApiController
    {
        /// <summary>
        /// Web API builds a controller per request, so each request gets its own ServiceFactory and
        /// nothing is kept in this field between requests.
        /// </summary>
        private readonly ServiceFactory _services = new ServiceFactory();

        /// <summary>
        /// The notification is bound from the JSON body.
        /// </summary>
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
            // StreamContent disposes the stream along with the response after it is sent, so the
            // service must hand back an open stream that it does not dispose itself.
            var response = new HttpResponseMessage(HttpStatusCode.OK) { Content = new StreamContent(_services.AdbService.DownloadSpacedeskFile(isLatestVersion)) };
            // Marks the body as raw bytes so clients save it as a file rather than render it.
            response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            return response;
        }

        /// <summary>
        /// Synchronous actions like this one hold the request until the service call returns. The
        /// ...Async ones are awaited.
        /// </summary>
        [HttpPost]
        [Route("EnableWirelessAccess")]
        public IHttpActionResult EnableWirelessAccess(string physicalAddress, string device)
        {
            _services.AdbService.EnableWirelessAccess(physicalAddress, device);
            return Ok();
        }

        [HttpPost]
        [Route("ConnectDevice")]
        public IHttpActionResult ConnectDevice(string physicalAddress, string ipadress)
        {
            _services.AdbService.ConnectDevice(physicalAddress, ipadress);
            return Ok();
        }

        [HttpPost]
        [Route("ConnectDeviceByServer")]
        public async Task<IHttpActionResult> ConnectDeviceByServer(string ipadress)
        {
            await _services.AdbService.ConnectDeviceByServerAsync(ipadress);
            return Ok();
        }

        [HttpPost]
        [Route("DisconnectDevice")]
        public IHttpActionResult DisconnectDevice(string physicalAddress, string ipadress)
        {
            _services.AdbService.DisconnectDevice(physicalAddress, ipadress);
            return Ok();
        }

        [HttpPost]
        [Route("DisconnectDeviceByServer")]
        public async Task<IHttpActionResult> DisconnectDeviceByServer(string ipadress)
        {
            await _services.AdbService.DisconnectDeviceByServerAsync(ipadress);
            return Ok();
        }

        [HttpPost]
        [Route("ReconnectDevice")]
        public IHttpActionResult ReconnectDevice(string physicalAddress, string ipadress, string deviceKey)
        {
            _services.AdbService.ReconnectDevice(physicalAddress, ipadress, deviceKey);
            return Ok();
        }

        [HttpPost]
        [Route("RebootDevice")]
        public IHttpActionResult RebootDevice(string physicalAddress, string ipadress)
        {
            _services.AdbService.RebootDevice(physicalAddress, ipadress);
            return Ok();
        }

        /// <summary>
        /// This action and ShutDownDeviceByServer read the query key ipAddress, while the other
        /// actions here read ipadress. Callers must use each action's own spelling.
        /// </summary>
        [HttpPost]
        [Route("RebootDeviceByServer")]
        public async Task<IHttpActionResult> RebootDeviceByServer(string ipAddress)
        {
            await _services.AdbService.RebootDeviceByServerAsync(ipAddress);
            return Ok();
        }

        [HttpPost]
        [Route("ShutDownDeviceByServer")]
        public async Task<IHttpActionResult> ShutDownDeviceByServer(string ipAddress)
        {
            await _services.AdbService.ShutDownDeviceByServerAsync(ipAddress);
            return Ok();
        }

        [HttpPost]
        [Route("StopSpacedesk")]
        public IHttpActionResult StopSpacedesk(string physicalAddress, string ipadress)
        {
            _services.AdbService.StopSpacedesk(physicalAddress, ipadress);
            return Ok();
        }

        [HttpPost]
        [Route("StartSpacedesk")]
        public IHttpActionResult StartSpacedesk(string physicalAddress, string ipadress)
        {
            _services.AdbService.StartSpacedesk(physicalAddress, ipadress);
            return Ok();
        }

        [HttpPost]
        [Route("RestartSpacedesk")]
        public IHttpActionResult RestartSpacedesk(string physicalAddress, string ipadress)
        {
            _services.AdbService.RestartSpacedesk(physicalAddress, ipadress);
            return Ok();
        }

        [HttpPost]
        [Route("RestartAgentApplication")]
        public async Task<IHttpActionResult> RestartAgentApplication(string physicalAddress)
        {
            await _services.AdbService.RestartAgentApplicationAsync(physicalAddress);
            return Ok();
        }

        /// <summary>
        /// Only one parameter may come from the body. The address list is therefore the JSON body,
        /// and physicalAddress and isDefault come from the query string.
        /// </summary>
        [HttpPost]
        [Route("UpdateSpacedesk")]
        public IHttpActionResult UpdateSpacedesk(string physicalAddress, [FromBody] List<string> ipaddresses, bool isDefault)
        {
            _services.AdbService.UpdateSpacedesk(physicalAddress, ipaddresses, isDefault);
            return Ok();
        }

        [HttpPost]
        [Route("UpdateAndroidAgent")]
        public async Task<IHttpActionResult> UpdateAndroidAgent([FromBody] IEnumerable<PhysicalAddressIpAddressViewModel> ipAddresses)
        {
            await _services.AdbService.UpdateAndroidAgentAsync(ipAddresses);
            return Ok();
        }

        /// <summary>
        /// deviceKey must parse as a Guid from the query string. The other four values pass through
        /// as strings.
        /// </summary>
        [HttpPost]
        [Route("UpdateDefaultSpacedeskConfiguration")]
        public IHttpActionResult UpdateDefaultSpacedeskConfiguration(string physicalAddress, string ipadress, string serverIp, System.Guid deviceKey, string encodingType)
        {
            _services.AdbService.UpdateDefaultSpacedeskConfiguration(physicalAddress, ipadress, serverIp, deviceKey, encodingType);
            return Ok();
        }

        /// <summary>
        /// devicesIp is the JSON body, and deviceKeys is read from repeated deviceKeys query keys.
        /// The two lists reach the service as separate arguments.
        /// </summary>
        [HttpPost]
        [Route("UpdateMultipleSpacedeskConfiguration")]
        public IHttpActionResult UpdateMultipleSpacedeskConfiguration(string physicalAddress, [FromBody] List<string> devicesIp, string serverIp, [FromUri] List<System.Guid> deviceKeys, string encodingType)
        {
            _services.AdbService.UpdateMultipleSpacedeskConfiguration(physicalAddress, devicesIp, serverIp, deviceKeys, encodingType);
            return Ok();
        }

        [HttpPost]
        [Route("UpdateSpacedeskConfiguration")]
        public IHttpActionResult UpdateSpacedeskConfiguration(string physicalAddress, string ipadress, string configFile)
        {
            _services.AdbService.UpdateSpacedeskConfiguration(physicalAddress, ipadress, configFile);
            return Ok();
        }

        /// <summary>
        /// The Get and Check actions below send an empty 200. Whatever the service call yields is
        /// not written to the response.
        /// </summary>
        [HttpPost]
        [Route("GetSpacedeskConfiguration")]
        public IHttpActionResult GetSpacedeskConfiguration(string physicalAddress, string ipadress)
        {
            _services.AdbService.GetSpacedeskConfiguration(physicalAddress, ipadress);
            return Ok();
        }

        [HttpPost]
        [Route("GetSpacedeskStatus")]
        public IHttpActionResult GetSpacedeskStatus(string physicalAddress, string ipadress)
        {
            _services.AdbService.GetSpacedeskStatus(physicalAddress, ipadress);
            return Ok();
        }

        [HttpPost]
        [Route("GetConnectedDevices")]
        public IHttpActionResult GetConnectedDevices(string physicalAddress)
        {
            _services.AdbService.GetConnectedDevices(physicalAddress);
            return Ok();
        }

        [HttpPost]
        [Route("GetConnectedDevicesToServer")]
        public IHttpActionResult GetConnectedDevicesToServer()
        {
            _services.AdbService.GetConnectedDevicesToServer();
            return Ok();
        }

        [HttpPost]
        [Route("GetLocalIpAddress")]
        public IHttpActionResult GetLocalIpAddress(string physicalAddress)
        {
            _services.AdbService.GetLocalIpAddress(physicalAddress);
            return Ok();
        }

        [HttpPost]
        [Route("CheckDeviceAvailable")]
        public IHttpActionResult CheckDeviceAvailable(string physicalAddress, string ipadress)
        {
            _services.AdbService.CheckDeviceAvailable(physicalAddress, ipadress);
            return Ok();
        }

        [HttpPost]
        [Route("RemoveDeviceFromList")]
        public IHttpActionResult RemoveDeviceFromList(string ipadress, [FromBody] List<string> physicalAddresses)
        {
            _services.AdbService.RemoveDeviceFromList(ipadress, physicalAddresses);
            return Ok();
        }

        /// <summary>
        /// Unlike most actions here, this one and UploadFile return the service's result as the
        /// response body.
        /// </summary>
        [HttpPost]
        [Route("RegisterDeviceKey")]
        public IHttpActionResult RegisterDeviceKey(string deviceKey, string ipadress)
        {
            return Ok(_services.AdbService.RegisterDeviceKey(deviceKey, ipadress));
        }

        [HttpPost]
        [Route("UploadFile")]
        public IHttpActionResult UploadFile(string apkFileName)
        {
            return Ok(_services.AdbService.UploadFile(apkFileName));
        }

        [HttpGet]
        [Route("DownloadAndroidAgentFile")]
        public IHttpActionResult DownloadAndroidAgentFile()
        {
            // A new HttpResponseMessage defaults to 200. No Content-Type is set here, unlike the
            // Spacedesk download.
            return ResponseMessage(new HttpResponseMessage { Content = new StreamContent(_services.AdbService.DownloadAndroidAgentFile()) });
        }

        [HttpPost]
        [Route("UpdateSpacedeskConfigurationForAllDevices")]
        public IHttpActionResult UpdateSpacedeskConfigurationForAllDevices(string physicalAddress, string serverIp, [FromBody] List<UpdateConfigurationDeviceViewModel> devices)
        {
            _services.AdbService.UpdateSpacedeskConfigurationForAllDevices(physicalAddress, serverIp, devices);
            return Ok();
        }

        [HttpPost]
        [Route("GetAllConnectedDevices")]
        public IHttpActionResult GetAllConnectedDevices([FromBody] List<string> physicalAddresses)
        {
            _services.AdbService.GetAllConnectedDevices(physicalAddresses);
            return Ok();
        }

        [HttpPost]
        [Route("RemoveDeviceKeysDuplicates")]
        public IHttpActionResult RemoveDeviceKeysDuplicates(string physicalAddress, [FromBody] List<string> deviceKeys)
        {
            _services.AdbService.RemoveDeviceKeysDuplicates(physicalAddress, deviceKeys);
            return Ok();
        }

        /// <summary>
        /// deviceState binds from the query string and accepts either the enum member name or its
        /// number.
        /// </summary>
        [HttpPost]
        [Route("SwitchDeviceStateByServer")]
        public async Task<IHttpActionResult> SwitchDeviceStateByServer(string ipAddress, DeviceState deviceState)
        {
            await _services.AdbService.SwitchDeviceStateByServerAsync(ipAddress, deviceState);
            return Ok();
        }
    }
}
