using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web.Http;
using Zenlelin.Common.Domain.Models.RealTimeInteraction;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.RealtimeInteraction.LocalDataModels;
using Zenlelin.Domain.Core.RealtimeInteraction.Notifications;
using Zenlelin.Domain.Core.ViewModels.LauncherViewModels;
using Zenlelin.Domain.Core.ViewModels.MachineViewModels;
using Zenlelin.Services.Interfaces;

namespace Zenlelin.Web.Controllers
{
    /// <summary>What the agent asks of and reports to the back end about its machine.</summary>
    [Authorize]
    [RoutePrefix("api/Machine")]
    public class MachineController : ApiController
    {
        private readonly ServiceFactory _services = new ServiceFactory();

        /// <summary>
        /// physicalAddress is a path segment here, not a query value. A value containing a slash
        /// would not match this route.
        /// </summary>
        [HttpGet]
        [Route("GetSynchDataAsync/{physicalAddress}")]
        public async Task<IHttpActionResult> GetSynchDataAsync(string physicalAddress)
        {
            return Ok(await _services.MachineService.GetSynchDataAsync(physicalAddress));
        }

        [HttpPost]
        [Route("PostLocalData/{contextId}")]
        public async Task<IHttpActionResult> PostLocalData(string contextId, [FromBody] LocalData localData)
        {
            // contextId comes from the path. Only LocalLaunchers from the body reaches the
            // service. A request without a body leaves localData null, and this line dereferences
            // it.
            await _services.MachineService.NotifyWebLocalDataFetchedAsync(contextId, localData.LocalLaunchers);
            return Ok();
        }

        [HttpPost]
        [Route("UpdateMachineTitle")]
        public async Task<IHttpActionResult> UpdateMachineTitle([FromBody] MachineTitleReportViewModel model)
        {
            await _services.MachineService.UpdateMachineTitleAsync(model);
            return Ok();
        }

        [HttpPost]
        [Route("AssignToCategory")]
        public async Task<IHttpActionResult> AssignToCategory([FromBody] AssignDeviceToCategoryViewModel model)
        {
            await _services.MachineService.AssignDevicesToCategoryAsync(model);
            return Ok();
        }

        [HttpPost]
        [Route("ReportMachineError")]
        public async Task<IHttpActionResult> ReportMachineError([FromBody] ErrorReport errorReport)
        {
            // The address is read from the report itself, not from the route or query, so the body
            // must carry it.
            await _services.MachineService.NotifyWebAboutMachineErrorOnDesktopAsync(errorReport.PhysicalAddress, errorReport);
            return Ok();
        }

        /// <summary>
        /// This is the only synchronous action in this class, and it returns Ok once the service
        /// call returns.
        /// </summary>
        [HttpPost]
        [Route("SendActiveWindows")]
        public IHttpActionResult SendActiveWindows([FromBody] MachineWindowsInfoViewModel machineWindowsInfo)
        {
            _services.MachineService.SendActiveWindows(machineWindowsInfo);
            return Ok();
        }

        [HttpPost]
        [Route("notify-user-with-info")]
        public async Task<IHttpActionResult> NotifyUserWithInfo([FromBody] Notification notification)
        {
            await _services.MachineService.NotifyWebUserWithInfoAsync(notification);
            return Ok();
        }

        /// <summary>
        /// The parameter is spelled userid. Query binding ignores case, so userId also matches.
        /// </summary>
        [HttpGet]
        [Route("GetActiveMachinesByUser")]
        public async Task<IHttpActionResult> GetActiveMachinesByUser(string userid)
        {
            return Ok(await _services.MachineService.GetActiveMachinesByUserAsync(userid));
        }

        [HttpPost]
        [Route("UpdateMachineShowPrimaryFlag")]
        public async Task<IHttpActionResult> UpdateMachineShowPrimaryFlag([FromBody] MachineShowPrimaryFlagViewModel model)
        {
            await _services.MachineService.UpdateMachineShowPrimaryFlagAsync(model);
            return Ok();
        }

        /// <summary>
        /// This is the single-device form of AssignToCategory, with both values taken from the
        /// query. categoryId may be omitted, in which case null is passed on.
        /// </summary>
        [HttpPost]
        [Route("AssignDeviceToCategory")]
        public async Task<IHttpActionResult> AssignDeviceToCategory(string machineAddress, int? categoryId)
        {
            await _services.MachineService.AssignDeviceToCategoryAsync(machineAddress, categoryId);
            return Ok();
        }

        /// <summary>
        /// There is no user argument, so the service decides whose machines are returned.
        /// GetMachinesByUser below works the same way.
        /// </summary>
        [HttpGet]
        [Route("GetActiveMachinesByOwner")]
        public async Task<IHttpActionResult> GetActiveMachinesByOwner()
        {
            return Ok(await _services.MachineService.GetActiveMachinesByOwnerAsync());
        }

        [HttpGet]
        [Route("GetMachinesByUser")]
        public async Task<IHttpActionResult> GetMachinesByUser()
        {
            return Ok(await _services.MachineService.GetMachinesByUserAsync());
        }

        /// <summary>
        /// The address and monitor handler come from the query string, and the report comes from
        /// the body.
        /// </summary>
        [HttpPost]
        [Route("NotifyWebAboutMonitorErrorOnDesktop")]
        public async Task<IHttpActionResult> NotifyWebAboutMonitorErrorOnDesktop(string physicalAddress, string monitorHandler, [FromBody] ErrorReport errReport)
        {
            await _services.MachineService.NotifyWebAboutMonitorErrorOnDesktopAsync(physicalAddress, monitorHandler, errReport);
            return Ok();
        }

        [HttpPost]
        [Route("SetUserLocation")]
        public async Task<IHttpActionResult> SetUserLocation([FromBody] UpdateUserLocationViewModel model)
        {
            await _services.MachineService.SetUserLocationAsync(model);
            return Ok();
        }

        [HttpGet]
        [Route("GetUserLocation")]
        public async Task<IHttpActionResult> GetUserLocation(string userId)
        {
            return Ok(await _services.MachineService.GetUserLocationAsync(userId));
        }

        [HttpGet]
        [Route("GetLastMachineUser")]
        public async Task<IHttpActionResult> GetLastMachineUser(string physicalAddress)
        {
            return Ok(await _services.MachineService.GetLastMachineUserAsync(physicalAddress));
        }

        [HttpGet]
        [Route("GetLocationNameByPhysicalAddress")]
        public async Task<IHttpActionResult> GetLocationNameByPhysicalAddress(string physicalAddress)
        {
            return Ok(await _services.MachineService.GetLocationNameByPhysicalAddressAsync(physicalAddress));
        }

        [HttpPost]
        [Route("StopAllPlaylists")]
        public async Task<IHttpActionResult> StopAllPlaylists(string physicalAddress)
        {
            await _services.MachineService.StopAllPlaylists(physicalAddress);
            return Ok();
        }

        [HttpPost]
        [Route("UpdatePhysicalAddress")]
        public async Task<IHttpActionResult> UpdatePhysicalAddress(string oldPhysicalAddress, string newPhysicalAddress)
        {
            // Both addresses are query values, and the old one is passed before the new one.
            await _services.MachineService.UpdatePhysicalAddressAsync(oldPhysicalAddress, newPhysicalAddress);
            return Ok();
        }

        [HttpPost]
        [Route("UpdateIpAddress")]
        public async Task<IHttpActionResult> UpdateIpAddress(string physicalAddress, string ipAddress)
        {
            await _services.MachineService.UpdateIpAddressAsync(physicalAddress, ipAddress);
            return Ok();
        }

        [HttpPost]
        [Route("UpdateAgentVersion")]
        public async Task<IHttpActionResult> UpdateAgentVersion(string physicalAddress, string agentVersion)
        {
            await _services.MachineService.UpdateAgentVersionAsync(physicalAddress, agentVersion);
            return Ok();
        }

        /// <summary>
        /// Group names come from the body. isToShowImage has no default and must appear in the
        /// query.
        /// </summary>
        [HttpPost]
        [Route("ShowImageInSnapshot")]
        public async Task<IHttpActionResult> ShowImageInSnapshot([FromBody] List<string> groupNames, bool isToShowImage)
        {
            await _services.MachineService.ShowImageInSnapshotAsync(groupNames, isToShowImage);
            return Ok();
        }

        /// <summary>
        /// A POST whose response carries no data, so the service call is its whole effect.
        /// </summary>
        [HttpPost]
        [Route("GetActiveWindows")]
        public async Task<IHttpActionResult> GetActiveWindows(string physicalAddress)
        {
            await _services.MachineService.GetActiveWindowsAsync(physicalAddress);
            return Ok();
        }
    }
}
