using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web.Http;
using Zenlelin.Common.Domain.Enums;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.ViewModels.WidgetsViewModel;

namespace Zenlelin.Web.Controllers
{
    [Authorize]
    [RoutePrefix("api/Application")]
    public class ApplicationController : ApiController
    {
        private readonly ServiceFactory _services = new ServiceFactory();

        /// <summary>
        /// message and type come from the query string, and type accepts the enum member name or
        /// its number.
        /// </summary>
        [HttpPost]
        [Route("notify-user-with-message")]
        public async Task<IHttpActionResult> NotifyUserWithMessage(string message, ApplicationNotificationTypes type)
        {
            await _services.ApplicationService.NotifyUserWithMessageAsync(message, type);
            return Ok();
        }

        /// <summary>
        /// Synchronous, so the request waits for the relaunch call. The addresses are the JSON
        /// body.
        /// </summary>
        [HttpPost]
        [Route("RelaunchAldeLix")]
        public IHttpActionResult RelaunchAldeLix([FromBody] List<string> physicalAddresses)
        {
            _services.ApplicationService.RelaunchAldeLix(physicalAddresses);
            return Ok();
        }

        [HttpGet]
        [Route("GetAllApplications")]
        public async Task<IHttpActionResult> GetAllApplications()
        {
            return Ok(await _services.ApplicationService.GetAllApplicationsAsync());
        }

        /// <summary>
        /// Sends an empty 200. The validation outcome is not written to the response.
        /// </summary>
        [HttpPost]
        [Route("ValidateSchemaToFrontEnd")]
        public IHttpActionResult ValidateSchemaToFrontEnd([FromBody] SchemaFEValidationViewModel schemaValidation)
        {
            _services.ApplicationService.ValidateSchemaToFrontEnd(schemaValidation);
            return Ok();
        }

        [HttpPost]
        [Route("CreateApp")]
        public async Task<IHttpActionResult> CreateApp([FromBody] SchemaDeploymentViewModel schemaDeployment)
        {
            await _services.ApplicationService.CreateAppAsync(schemaDeployment);
            return Ok();
        }

        [HttpPost]
        [Route("UpdateApp")]
        public async Task<IHttpActionResult> UpdateApp([FromBody] UpdateSchemaDeploymentViewModel schemaDeployment)
        {
            await _services.ApplicationService.UpdateAppAsync(schemaDeployment);
            return Ok();
        }

        /// <summary>
        /// applicationId must parse as an int from the query string.
        /// </summary>
        [HttpPost]
        [Route("DeleteApp")]
        public async Task<IHttpActionResult> DeleteApp(int applicationId)
        {
            await _services.ApplicationService.DeleteAppAsync(applicationId);
            return Ok();
        }
    }
}
