using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web.Http;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.ViewModels.LauncherViewModels;

namespace Zenlelin.Web.Controllers
{
    /// <summary>
    /// Web API builds one controller per request, so each request gets its own ServiceFactory.
    /// Nothing in this class outlives a request.
    /// </summary>
    [Authorize]
    [RoutePrefix("api/Launcher")]
    public class LauncherController : ApiController
    {
        private readonly ServiceFactory _services = new ServiceFactory();

        /// <summary>
        /// A POST whose id is a query value, not part of the body.
        /// </summary>
        [HttpPost]
        [Route("DeleteLauncher")]
        public async Task<IHttpActionResult> DeleteLauncher(int id)
        {
            await _services.LauncherService.DeleteLauncher(id);
            return Ok();
        }

        [HttpGet]
        [Route("GetAllLaunchersByCompany")]
        public async Task<IHttpActionResult> GetAllLaunchersByCompany(int companyId)
        {
            return Ok(await _services.LauncherService.GetAllLaunchersByCompanyAsync(companyId));
        }

        [HttpGet]
        [Route("GetAllLocalLaunchersByCompany")]
        public async Task<IHttpActionResult> GetAllLocalLaunchersByCompany(int companyId)
        {
            return Ok(await _services.LauncherService.GetAllLocalLaunchersByCompanyAsync(companyId));
        }

        [HttpGet]
        [Route("GetLocalByMachine")]
        public async Task<IHttpActionResult> GetLocalByMachine(string physicalAddress)
        {
            return Ok(await _services.LauncherService.GetLocalByMachineAsync(physicalAddress));
        }

        [HttpGet]
        [Route("GetAllGenericLaunchersByCompany")]
        public async Task<IHttpActionResult> GetAllGenericLaunchersByCompany(int companyId)
        {
            return Ok(await _services.LauncherService.GetAllGenericLaunchersByCompanyAsync(companyId));
        }

        [HttpPost]
        [Route("SetLauncher")]
        public async Task<IHttpActionResult> SetLauncher([FromBody] Launcher target)
        {
            return Ok(await _services.LauncherService.SetLauncherAsync(target));
        }

        /// <summary>
        /// Both ids are required query values, and the features are looked up for the pair.
        /// </summary>
        [HttpGet]
        [Route("GetLauncherFeaturesByLauncherId")]
        public async Task<IHttpActionResult> GetLauncherFeaturesByLauncherId(int launcherId, int playlistItemId)
        {
            return Ok(await _services.LauncherService.GetLauncherFeaturesByLauncherIdAsync(launcherId, playlistItemId));
        }

        [HttpPost]
        [Route("SetLauncherFeatures")]
        public async Task<IHttpActionResult> SetLauncherFeatures([FromBody] LauncherFeature target)
        {
            await _services.LauncherService.SetLauncherFeaturesAsync(target);
            return Ok();
        }

        /// <summary>
        /// The whole request is handed to the service. No parameter binds the body, so the action
        /// leaves the upload unread.
        /// </summary>
        [HttpPost]
        [Route("UploadLauncherImage")]
        public async Task<IHttpActionResult> UploadLauncherImage()
        {
            return Ok(await _services.LauncherService.UploadLauncherImageAsync(Request));
        }

        [HttpPost]
        [Route("SetDefaultLauncherImage")]
        public async Task<IHttpActionResult> SetDefaultLauncherImage(int launcherId)
        {
            return Ok(await _services.LauncherService.SetDefaultLauncherImageAsync(launcherId));
        }

        /// <summary>
        /// Positions for many launchers arrive as one list in the body and go to the service in a
        /// single call.
        /// </summary>
        [HttpPost]
        [Route("UpdateLaunchersPositions")]
        public async Task<IHttpActionResult> UpdateLaunchersPositions([FromBody] List<LauncherPositionViewModel> launchers)
        {
            await _services.LauncherService.UpdateLaunchersPositions(launchers);
            return Ok();
        }
    }
}
