using System.Threading.Tasks;
using System.Web.Http;
using Zenlelin.Domain.Core.ViewModels.AccountViewModels;
using Zenlelin.Domain.Core.ViewModels.AccountViewModels.UserModels;

namespace Zenlelin.Web.Controllers
{
    [RoutePrefix("api/Account")]
    public class AccountController : ApiController
    {
        private readonly ServiceFactory _services = new ServiceFactory();

        /// <summary>A signed-in user registers a user of the same company (the service needs one).</summary>
        [Authorize]
        [HttpPost]
        [Route("Register")]
        public async Task<IHttpActionResult> Register([FromBody] RegisterAccountViewModel model)
        {
            await _services.AccountService.RegisterUserAsync(model);
            return Ok();
        }

        [AllowAnonymous]
        [HttpPost]
        [Route("IsTwoFactorEnabledForUser")]
        public async Task<IHttpActionResult> IsTwoFactorEnabledForUser([FromBody] UserCredentialsViewModel userCredentials)
        {
            return Ok(await _services.AccountService.IsTwoFactorEnabledForUserAsync(userCredentials));
        }
    }
}
