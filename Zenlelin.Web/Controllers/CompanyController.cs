using System.Threading.Tasks;
using System.Web.Http;
using Zenlelin.Services.Interfaces;

namespace Zenlelin.Web.Controllers
{
    /// <summary>
    /// [Authorize] without roles checks sign-in only, so any authenticated caller reaches
    /// GetAllCompanies.
    /// </summary>
    [Authorize]
    [RoutePrefix("api/Company")]
    public class CompanyController : ApiController
    {
        private readonly ServiceFactory _services = new ServiceFactory();

        [HttpGet]
        [Route("GetAllCompanies")]
        public async Task<IHttpActionResult> GetAllCompanies()
        {
            return Ok(await _services.CompanyService.GetAllCompanies());
        }
    }
}
