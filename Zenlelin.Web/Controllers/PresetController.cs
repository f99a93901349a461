using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web.Http;
using Zenlelin.Domain.Core.ViewModels.WallsViewModels.PresetViewModels;

namespace Zenlelin.Web.Controllers
{
    [Authorize]
    [RoutePrefix("api/Preset")]
    public class PresetController : ApiController
    {
        private readonly ServiceFactory _services = new ServiceFactory();

        /// <summary>
        /// physicalAddress comes from the query string. The 200 is sent only after the awaited
        /// service call returns.
        /// </summary>
        [HttpPost]
        [Route("StartPresetPackageCreation")]
        public async Task<IHttpActionResult> StartPresetPackageCreation(string physicalAddress)
        {
            await _services.PresetService.StartPresetPackageCreationAsync(physicalAddress);
            return Ok();
        }

        [HttpPost]
        [Route("RefreshPreset")]
        public async Task<IHttpActionResult> RefreshPreset(string physicalAddress)
        {
            await _services.PresetService.RefreshPresetAsync(physicalAddress);
            return Ok();
        }

        /// <summary>
        /// physicalAddress comes from the query and the preset from the body, since only one
        /// parameter may be read from the body.
        /// </summary>
        [HttpPost]
        [Route("ApplyPreset")]
        public async Task<IHttpActionResult> ApplyPreset(string physicalAddress, [FromBody] PresetViewModel preset)
        {
            await _services.PresetService.ApplyPresetAsync(physicalAddress, preset);
            return Ok();
        }

        [HttpPost]
        [Route("CreatePreset")]
        public async Task<IHttpActionResult> CreatePreset([FromBody] CreatePresetViewModel createPresetViewModel)
        {
            return Ok(await _services.PresetService.CreatePresetAsync(createPresetViewModel));
        }

        /// <summary>
        /// The body is a JSON array. An empty array reaches the service as an empty sequence, and a
        /// missing body arrives as null.
        /// </summary>
        [HttpPost]
        [Route("CreatePresets")]
        public async Task<IHttpActionResult> CreatePresets([FromBody] IEnumerable<CreatePresetViewModel> createPresetViewModels)
        {
            return Ok(await _services.PresetService.CreatePresetsAsync(createPresetViewModels));
        }

        /// <summary>
        /// Awaited even though the service method has no Async suffix.
        /// </summary>
        [HttpGet]
        [Route("GetPresetById")]
        public async Task<IHttpActionResult> GetPresetById(int id)
        {
            return Ok(await _services.PresetService.GetPresetById(id));
        }

        [HttpGet]
        [Route("GetPresetsByMachine")]
        public async Task<IHttpActionResult> GetPresetsByMachine(string physicalAddress)
        {
            return Ok(await _services.PresetService.GetPresetsByMachine(physicalAddress));
        }

        [HttpPost]
        [Route("DeletePresetById")]
        public async Task<IHttpActionResult> DeletePresetById(int id)
        {
            await _services.PresetService.DeletePresetByIdAsync(id);
            return Ok();
        }

        /// <summary>
        /// Both id and title come from the query string, so the title must be URL-encoded.
        /// </summary>
        [HttpPost]
        [Route("UpdatePresetTitle")]
        public async Task<IHttpActionResult> UpdatePresetTitle(int id, string title)
        {
            await _services.PresetService.UpdatePresetTitleAsync(id, title);
            return Ok();
        }
    }
}
