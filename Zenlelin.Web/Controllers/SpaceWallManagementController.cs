using System.Threading.Tasks;
using System.Web.Http;
using Zenlelin.Domain.Core.ViewModels.WallsViewModels.WallMonitorViewModels;
using Zenlelin.Domain.Core.ViewModels.WallsViewModels.WallViewModels;

namespace Zenlelin.Web.Controllers
{
    [Authorize]
    [RoutePrefix("api/SpaceWallManagement")]
    public class SpaceWallManagementController : ApiController
    {
        private readonly ServiceFactory _services = new ServiceFactory();

        /// <summary>
        /// physicalAddress comes from the query string and the adjustment from the body, since only
        /// one parameter can be read from the body.
        /// </summary>
        [HttpPost]
        [Route("AdjustMonitor")]
        public async Task<IHttpActionResult> AdjustMonitor(string physicalAddress, [FromBody] MonitorAdjustmentViewModel monitorAdjustmentViewModel)
        {
            await _services.SpaceWallManagementService.AdjustMonitorAsync(physicalAddress, monitorAdjustmentViewModel);
            return Ok();
        }

        /// <summary>
        /// Same split for calibration: the machine address is in the query and the calibration data
        /// in the body.
        /// </summary>
        [HttpPost]
        [Route("CalibrateWall")]
        public async Task<IHttpActionResult> CalibrateWall(string physicalAddress, [FromBody] WallCalibrationViewModel wallCalibrationViewModel)
        {
            await _services.SpaceWallManagementService.CalibrateWallAsync(physicalAddress, wallCalibrationViewModel);
            return Ok();
        }
    }
}
