using System.Threading.Tasks;
using System.Web.Http;
using Zenlelin.Domain.Core.ViewModels.WallsViewModels.OSBaseViewModels;

namespace Zenlelin.Web.Controllers
{
    [Authorize]
    [RoutePrefix("api/licenses")]
    public class LicensesController : ApiController
    {
        private readonly ServiceFactory _services = new ServiceFactory();

        [HttpPost]
        [Route("generate-osbase-license-keys-file")]
        public async Task<IHttpActionResult> GenerateOSBaseLicenseKeysFile([FromBody] GenerateOSBaseLicenseFileViewModel model)
        {
            return Ok(await _services.OSBaseLicenseService.GenerateOsBaseLicenseFileAsync(model));
        }
    }
}
