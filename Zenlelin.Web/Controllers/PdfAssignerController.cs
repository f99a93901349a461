using System.Threading.Tasks;
using System.Web.Http;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.ViewModels.PdfPlaylistViewModels;

namespace Zenlelin.Web.Controllers
{
    /// <summary>
    /// Every action delegates to PdfAssignerService and returns either the service result or an
    /// empty Ok.
    /// </summary>
    [Authorize]
    [RoutePrefix("api/PdfAssigner")]
    public class PdfAssignerController : ApiController
    {
        private readonly ServiceFactory _services = new ServiceFactory();

        [HttpGet]
        [Route("GetMonitorsGroupedByTags")]
        public async Task<IHttpActionResult> GetMonitorsGroupedByTags()
        {
            return Ok(await _services.PdfAssignerService.GetMonitorsGroupedByTagsAsync());
        }

        /// <summary>
        /// No parameter binds the request body, so the action leaves the upload unread.
        /// </summary>
        [HttpPost]
        [Route("UploadPdfFile")]
        public async Task<IHttpActionResult> UploadPdfFile()
        {
            return Ok(await _services.PdfAssignerService.UploadPdfFileAsync());
        }

        [HttpGet]
        [Route("GetRecentPdfFiles")]
        public async Task<IHttpActionResult> GetRecentPdfFiles()
        {
            return Ok(await _services.PdfAssignerService.GetRecentPdfFilesAsync());
        }

        [HttpPost]
        [Route("RecreatePlaylistsForTags")]
        public async Task<IHttpActionResult> RecreatePlaylistsForTags([FromBody] UpdateMonitorsPlaylistViewModel updateMonitorsPlaylistViewModel)
        {
            return Ok(await _services.PdfAssignerService.RecreatePlaylistsForTagsAsync(updateMonitorsPlaylistViewModel));
        }

        [HttpGet]
        [Route("GetAllPdfPlaylistsByCurrentUser")]
        public async Task<IHttpActionResult> GetAllPdfPlaylistsByCurrentUser()
        {
            return Ok(await _services.PdfAssignerService.GetAllPdfPlaylistsByCurrentUserAsync());
        }

        [HttpPost]
        [Route("CreatePdfPlaylist")]
        public async Task<IHttpActionResult> CreatePdfPlaylist([FromBody] CreatePdfPlaylistViewModel createPdfPlaylistViewModel)
        {
            return Ok(await _services.PdfAssignerService.CreatePdfPlaylistAsync(createPdfPlaylistViewModel));
        }

        [HttpPost]
        [Route("DeletePdfPlaylist")]
        public async Task<IHttpActionResult> DeletePdfPlaylist(int id)
        {
            await _services.PdfAssignerService.DeletePdfPlaylistAsync(id);
            return Ok();
        }

        [HttpGet]
        [Route("GetFileTitleByFileId")]
        public async Task<IHttpActionResult> GetFileTitleByFileId(string id)
        {
            return Ok(await _services.PdfAssignerService.GetFileTitleByFileIdAsync(id));
        }

        /// <summary>
        /// This route name also exists in MachineController, but this one goes through
        /// PdfAssignerService under api/PdfAssigner.
        /// </summary>
        [HttpGet]
        [Route("GetLocationNameByPhysicalAddress")]
        public async Task<IHttpActionResult> GetLocationNameByPhysicalAddress(string physicalAddress)
        {
            return Ok(await _services.PdfAssignerService.GetLocationNameByPhysicalAddressAsync(physicalAddress));
        }

        /// <summary>
        /// id comes from the query string and the changes come from the body, and both are needed.
        /// </summary>
        [HttpPost]
        [Route("UpdatePdfPlaylist")]
        public async Task<IHttpActionResult> UpdatePdfPlaylist(int id, [FromBody] UpdatePdfPlaylistViewModel updatePdfPlaylistViewModel)
        {
            return Ok(await _services.PdfAssignerService.UpdatePdfPlaylistAsync(id, updatePdfPlaylistViewModel));
        }

        /// <summary>
        /// All three values are required query strings, and the service result is returned.
        /// </summary>
        [HttpPost]
        [Route("SAPApiDownloadFile")]
        public async Task<IHttpActionResult> SAPApiDownloadFile(string material, string cell, string physicalAddress)
        {
            return Ok(await _services.PdfAssignerService.SAPApiDownloadFile(material, cell, physicalAddress));
        }

        [HttpGet]
        [Route("TestSAPConnection")]
        public async Task<IHttpActionResult> TestSAPConnection(string username, string password)
        {
            return Ok(await _services.PdfAssignerService.TestSAPConnection(username, password));
        }

        /// <summary>
        /// The settings entity is bound from the body and no data is returned. GetSettings reads
        /// the settings back.
        /// </summary>
        [HttpPost]
        [Route("UpdateSettings")]
        public async Task<IHttpActionResult> UpdateSettings([FromBody] PdfAssignerSettings settings)
        {
            await _services.PdfAssignerService.UpdateSettings(settings);
            return Ok();
        }

        [HttpGet]
        [Route("GetSettings")]
        public async Task<IHttpActionResult> GetSettings()
        {
            return Ok(await _services.PdfAssignerService.GetSettings());
        }

        /// <summary>
        /// Body only, so the assignments go to the service as received.
        /// </summary>
        [HttpPost]
        [Route("AssignPlaylistToMonitorTag")]
        public async Task<IHttpActionResult> AssignPlaylistToMonitorTag([FromBody] MonitorTagPlaylistAssignmentViewModel assignments)
        {
            await _services.PdfAssignerService.AssignPlaylistToMonitorTagAsync(assignments);
            return Ok();
        }
    }
}
