using System;
using System.Threading.Tasks;
using System.Web.Http;
using Zenlelin.Domain.Core.ViewModels.ScheduleViewModels;

namespace Zenlelin.Web.Controllers
{
    [Authorize]
    [RoutePrefix("api/Schedule")]
    public class ScheduleController : ApiController
    {
        private readonly ServiceFactory _services = new ServiceFactory();

        [HttpPost]
        [Route("AddSchedule")]
        public async Task<IHttpActionResult> AddSchedule([FromBody] CreateScheduleDTO model)
        {
            // The DTO comes from the body, and the 200 carries no content.
            await _services.ScheduleService.AddScheduleAsync(model);
            return Ok();
        }

        [HttpPost]
        [Route("AddScheduleForListOfMonitors")]
        public async Task<IHttpActionResult> AddScheduleForListOfMonitors([FromBody] CreateSheduleForListOfMonitorDTO model)
        {
            await _services.ScheduleService.AddScheduleForListOfMonitorsAsync(model);
            return Ok();
        }

        /// <summary>
        /// With no date in the query, null reaches the service. A supplied value must be a string
        /// DateTime can parse.
        /// </summary>
        [HttpGet]
        [Route("GetAllSchedulesByDate")]
        public async Task<IHttpActionResult> GetAllSchedulesByDate(DateTime? date = null)
        {
            return Ok(await _services.ScheduleService.GetAllSchedulesByDateAsync(date));
        }

        /// <summary>
        /// [FromUri] builds the parameters object from query-string fields, because this GET
        /// carries no body.
        /// </summary>
        [HttpGet]
        [Route("GetByTimelineRequest")]
        public async Task<IHttpActionResult> GetByTimelineRequest([FromUri] TimelineRequestParameters parameters)
        {
            return Ok(await _services.ScheduleService.GetByTimelineRequestAsync(parameters));
        }

        [HttpGet]
        [Route("GetScheduleById")]
        public async Task<IHttpActionResult> GetScheduleById(int id)
        {
            return Ok(await _services.ScheduleService.GetScheduleByIdAsync(id));
        }

        [HttpGet]
        [Route("GetScheduleByScheduleRequest")]
        public async Task<IHttpActionResult> GetScheduleByScheduleRequest([FromUri] ScheduleRequestParameters parameters)
        {
            // As with the timeline request, the object is filled from the query string.
            return Ok(await _services.ScheduleService.GetScheduleByScheduleRequestAsync(parameters));
        }

        /// <summary>
        /// onlyActive defaults to true, so callers must pass onlyActive=false to get inactive
        /// schedules too.
        /// </summary>
        [HttpGet]
        [Route("GetSchedulesByMachine")]
        public async Task<IHttpActionResult> GetSchedulesByMachine(string physicalAddress, bool onlyActive = true)
        {
            return Ok(await _services.ScheduleService.GetSchedulesByMachineAsync(physicalAddress, onlyActive));
        }

        [HttpPost]
        [Route("RemoveSchedule")]
        public async Task<IHttpActionResult> RemoveSchedule(int id)
        {
            await _services.ScheduleService.RemoveScheduleAsync(id);
            return Ok();
        }

        /// <summary>
        /// Turning a schedule off or on is separate from RemoveSchedule. Each takes only the id
        /// from the query.
        /// </summary>
        [HttpPost]
        [Route("TurnOffSchedule")]
        public async Task<IHttpActionResult> TurnOffSchedule(int id)
        {
            await _services.ScheduleService.TurnOffScheduleAsync(id);
            return Ok();
        }

        [HttpPost]
        [Route("TurnOnSchedule")]
        public async Task<IHttpActionResult> TurnOnSchedule(int id)
        {
            await _services.ScheduleService.TurnOnScheduleAsync(id);
            return Ok();
        }

        [HttpPost]
        [Route("UpdateSchedule")]
        public async Task<IHttpActionResult> UpdateSchedule([FromBody] UpdateScheduleDTO model)
        {
            await _services.ScheduleService.UpdateScheduleAsync(model);
            return Ok();
        }
    }
}
