using System;
using System.Threading.Tasks;
using System.Web.Http;

namespace Zenlelin.Web.Controllers
{
    [Authorize]
    [RoutePrefix("api/UserDapper")]
    public class UserDapperController : ApiController
    {
        private readonly ServiceFactory _services = new ServiceFactory();

        /// <summary>
        /// Synchronous; the service's result becomes the 200 body. uid and dateTime both come from
        /// the query string.
        /// </summary>
        [HttpGet]
        [Route("CheckIfUserMustRelogin")]
        public IHttpActionResult CheckIfUserMustRelogin(string uid, DateTime dateTime)
        {
            return Ok(_services.UserDapperService.CheckIfUserMustRelogin(uid, dateTime));
        }

        [HttpPost]
        [Route("ForceUserRelogin")]
        public async Task<IHttpActionResult> ForceUserRelogin(string uid)
        {
            // uid comes from the query string, and the 200 carries no content.
            await _services.UserDapperService.ForceUserRelogin(uid);
            return Ok();
        }
    }
}
