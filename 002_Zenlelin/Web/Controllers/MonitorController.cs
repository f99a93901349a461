using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web.Http;
using Zenlelin.Common.Domain.Models.MonitorModels;
using Zenlelin.Domain.Core.Entities;

namespace Zenlelin.Web.Controllers
{
    [Authorize]
    [RoutePrefix("api/Monitor")]
    public class MonitorController : ApiController
    {
        private readonly ServiceFactory _services = new ServiceFactory();

        [HttpPost]
        [Route("RegisterMonitors")]
        public async Task<IHttpActionResult> RegisterMonitors([FromBody] Machine machine)
        {
            await _services.MonitorService.RegisterNewMonitorsAsync(machine);
            return Ok();
        }

        [HttpPost]
        [Route("add-actual-monitors")]
        public async Task<IHttpActionResult> AddActualMonitors([FromBody] IEnumerable<AddActualMonitorsInput> input)
        {
            return Ok(await _services.MonitorService.AddActualMonitors(input));
        }
    }
}
