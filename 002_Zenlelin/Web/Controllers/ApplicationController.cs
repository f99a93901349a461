using System.Threading.Tasks;
using System.Web.Http;
using Zenlelin.Common.Domain.Enums;

namespace Zenlelin.Web.Controllers
{
    [Authorize]
    [RoutePrefix("api/Application")]
    public class ApplicationController : ApiController
    {
        private readonly ServiceFactory _services = new ServiceFactory();

        [HttpPost]
        [Route("notify-user-with-message")]
        public async Task<IHttpActionResult> NotifyUserWithMessage(string message, ApplicationNotificationTypes type)
        {
            await _services.ApplicationService.NotifyUserWithMessageAsync(message, type);
            return Ok();
        }
    }
}
