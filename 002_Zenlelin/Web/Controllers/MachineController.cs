using System.Threading.Tasks;
using System.Web.Http;
using Zenlelin.Common.Domain.Models.RealTimeInteraction;
using Zenlelin.Domain.Core.RealtimeInteraction.LocalDataModels;
using Zenlelin.Domain.Core.RealtimeInteraction.Notifications;

namespace Zenlelin.Web.Controllers
{
    /// <summary>What the agent asks of and reports to the back end about its machine.</summary>
    [Authorize]
    [RoutePrefix("api/Machine")]
    public class MachineController : ApiController
    {
        private readonly ServiceFactory _services = new ServiceFactory();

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
            await _services.MachineService.NotifyWebAboutMachineErrorOnDesktopAsync(errorReport.PhysicalAddress, errorReport);
            return Ok();
        }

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
    }
}
