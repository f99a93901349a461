using System.Threading.Tasks;
using System.Web.Http;
using Zenlelin.Domain.Core.Common.MonitorKey;

namespace Zenlelin.Web.Controllers
{
    [Authorize]
    [RoutePrefix("api/DirectoriesChecker")]
    public class DirectoriesCheckerController : ApiController
    {
        private readonly ServiceFactory _services = new ServiceFactory();

        /// <summary>
        /// The keys come from the body and isAssignment from the query string, which is false when
        /// absent. The service takes the two in the reverse order.
        /// </summary>
        [HttpPost]
        [Route("UpdatePaths")]
        public async Task<IHttpActionResult> UpdatePaths([FromBody] MonitorKey[] monitorKeys, bool isAssignment = false)
        {
            await _services.DirectoriesCheckerService.UpdatePathsAsync(isAssignment, monitorKeys);
            return Ok();
        }
    }
}
