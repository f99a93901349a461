using System.Threading.Tasks;
using System.Web.Http;
using Zenlelin.Domain.Core.Common.MonitorKey;
using Zenlelin.Domain.Core.ViewModels.MonitorTagViewModels;

namespace Zenlelin.Web.Controllers
{
    [Authorize]
    [RoutePrefix("api/MonitorTag")]
    public class MonitorTagController : ApiController
    {
        private readonly ServiceFactory _services = new ServiceFactory();

        [HttpGet]
        [Route("GetAllMonitorTagsByUser")]
        public async Task<IHttpActionResult> GetAllMonitorTagsByUser(string userId = null)
        {
            return Ok(await _services.MonitorTagService.GetAllMonitorTagsByUserAsync(userId));
        }

        [HttpGet]
        [Route("GetMonitorTagById")]
        public async Task<IHttpActionResult> GetMonitorTagById(int monitorTagId)
        {
            return Ok(await _services.MonitorTagService.GetMonitorTagByIdAsync(monitorTagId));
        }

        /// <summary>
        /// [FromUri] makes Web API build MonitorKey from query values named after its properties,
        /// since this GET has no body.
        /// </summary>
        [HttpGet]
        [Route("GetMonitorTagsByMonitorKey")]
        public async Task<IHttpActionResult> GetMonitorTagsByMonitorKey([FromUri] MonitorKey monitorKey)
        {
            return Ok(await _services.MonitorTagService.GetMonitorTagsByMonitorKeyAsync(monitorKey));
        }

        [HttpPost]
        [Route("CreateMonitorTag")]
        public async Task<IHttpActionResult> CreateMonitorTag([FromBody] CreateMonitorTagViewModel createMonitorTagViewModel)
        {
            return Ok(await _services.MonitorTagService.CreateMonitorTagAsync(createMonitorTagViewModel));
        }

        [HttpPost]
        [Route("UpdateMonitorTag")]
        public async Task<IHttpActionResult> UpdateMonitorTag([FromBody] UpdateMonitorTagViewModel updateMonitorTagViewModel)
        {
            return Ok(await _services.MonitorTagService.UpdateMonitorTagAsync(updateMonitorTagViewModel));
        }

        [HttpPost]
        [Route("DeleteMonitorTag")]
        public async Task<IHttpActionResult> DeleteMonitorTag(int monitorTagId)
        {
            await _services.MonitorTagService.DeleteMonitorTagAsync(monitorTagId);
            return Ok();
        }

        /// <summary>
        /// Assign and unassign take the same view model, and only the service call differs.
        /// </summary>
        [HttpPost]
        [Route("AssignMonitorTagToMonitor")]
        public async Task<IHttpActionResult> AssignMonitorTagToMonitor([FromBody] AssignMonitorTagViewModel assignMonitorTagViewModel)
        {
            await _services.MonitorTagService.AssignMonitorTagToMonitorAsync(assignMonitorTagViewModel);
            return Ok();
        }

        [HttpPost]
        [Route("UnAssignMonitorTagFromMonitor")]
        public async Task<IHttpActionResult> UnAssignMonitorTagFromMonitor([FromBody] AssignMonitorTagViewModel assignMonitorTagViewModel)
        {
            await _services.MonitorTagService.UnAssignMonitorTagFromMonitorAsync(assignMonitorTagViewModel);
            return Ok();
        }

        /// <summary>
        /// GroupedByUsers and GroupedByUser below are separate routes with separate service calls.
        /// Neither takes a user argument.
        /// </summary>
        [HttpGet]
        [Route("GetAllMonitorTagsGroupedByUsers")]
        public async Task<IHttpActionResult> GetAllMonitorTagsGroupedByUsers()
        {
            return Ok(await _services.MonitorTagService.GetAllMonitorTagsGroupedByUsersAsync());
        }

        [HttpGet]
        [Route("GetAllMonitorTagsGroupedByUser")]
        public async Task<IHttpActionResult> GetAllMonitorTagsGroupedByUser()
        {
            return Ok(await _services.MonitorTagService.GetAllMonitorTagsGroupedByUserAsync());
        }

        /// <summary>
        /// uid comes from the query string, and the action returns no data.
        /// </summary>
        [HttpPost]
        [Route("RequestWebUserToRefreshMonitorTags")]
        public async Task<IHttpActionResult> RequestWebUserToRefreshMonitorTags(string uid)
        {
            await _services.MonitorTagService.RequestWebUserToRefreshMonitorTagsAsync(uid);
            return Ok();
        }
    }
}
