using System.Threading.Tasks;
using System.Web.Http;
using Zenlelin.Domain.Core.ViewModels.WallsViewModels.PresetViewModels;

namespace Zenlelin.Web.Controllers
{
    /// <summary>
    /// The prefix does not follow the controller name: these actions live under api/walls/presets.
    /// </summary>
    [Authorize]
    [RoutePrefix("api/walls/presets")]
    public class PresetsController : ApiController
    {
        private readonly ServiceFactory _services = new ServiceFactory();

        /// <summary>
        /// userId comes from the path and the preset from the body.
        /// </summary>
        [HttpPost]
        [Route("notify-user-with-preset/{userId}")]
        public async Task<IHttpActionResult> NotifyUserWithPreset(string userId, [FromBody] PresetViewModel preset)
        {
            await _services.PresetService.NotifyUserWithPresetAsync(userId, preset);
            return Ok();
        }
    }
}
