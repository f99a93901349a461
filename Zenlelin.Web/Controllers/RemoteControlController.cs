using System.Threading.Tasks;
using System.Web.Http;
using Zenlelin.Common.Domain.Models.RemoteDesktopModels;
using Zenlelin.Services.Interfaces.Dtos;

namespace Zenlelin.Web.Controllers
{
    /// <summary>
    /// Every action here is a POST that awaits the service before answering 200. Service exceptions
    /// go through the global filter.
    /// </summary>
    [Authorize]
    [RoutePrefix("api/RemoteControl")]
    public class RemoteControlController : ApiController
    {
        private readonly ServiceFactory _services = new ServiceFactory();

        [HttpPost]
        [Route("ConnectToDesktopForStreaming")]
        public async Task<IHttpActionResult> ConnectToDesktopForStreaming([FromBody] ConnectToRemoteDesktopInput input)
        {
            await _services.RemoteControlService.ConnectToDesktopForStreaming(input);
            return Ok();
        }

        /// <summary>
        /// The cursor point comes from the body and the monitor handler from the query string.
        /// </summary>
        [HttpPost]
        [Route("SetCursorPosition")]
        public async Task<IHttpActionResult> SetCursorPosition([FromBody] CursorPoint cursorPoint, string monitorHandler)
        {
            await _services.RemoteControlService.SetCursorPosition(cursorPoint, monitorHandler);
            return Ok();
        }

        [HttpPost]
        [Route("ClickEventForRemoteDesktop")]
        public async Task<IHttpActionResult> ClickEventForRemoteDesktop([FromBody] ClickPoint clickPoint)
        {
            await _services.RemoteControlService.ClickEventForRemoteDesktop(clickPoint);
            return Ok();
        }

        /// <summary>
        /// The vertical and horizontal scroll actions both take a single int from the query string
        /// and pass it on unchanged.
        /// </summary>
        [HttpPost]
        [Route("ScrollEventForRemoteDesktop")]
        public async Task<IHttpActionResult> ScrollEventForRemoteDesktop(int scrollAmount)
        {
            await _services.RemoteControlService.ScrollEventForRemoteDesktop(scrollAmount);
            return Ok();
        }

        [HttpPost]
        [Route("ScrollEventForRemoteDesktopHorizontal")]
        public async Task<IHttpActionResult> ScrollEventForRemoteDesktopHorizontal(int scrollAmount)
        {
            await _services.RemoteControlService.ScrollEventForRemoteDesktopHorizontal(scrollAmount);
            return Ok();
        }

        /// <summary>
        /// keyCode and shortcutKey come from the query string. The enum binds from either its name
        /// or its number.
        /// </summary>
        [HttpPost]
        [Route("KeyPressForRemoteDesktop")]
        public async Task<IHttpActionResult> KeyPressForRemoteDesktop(int keyCode, ShortcutKey shortcutKey)
        {
            await _services.RemoteControlService.KeyPressForRemoteDesktop(keyCode, shortcutKey);
            return Ok();
        }

        /// <summary>
        /// Takes only the monitor handler from the query string, with no body.
        /// </summary>
        [HttpPost]
        [Route("DisconnectFromRemoteDesktop")]
        public async Task<IHttpActionResult> DisconnectFromRemoteDesktop(string monitorHandler)
        {
            await _services.RemoteControlService.DisconnectFromRemoteDesktop(monitorHandler);
            return Ok();
        }

        /// <summary>
        /// The whole movement arrives as one body object.
        /// </summary>
        [HttpPost]
        [Route("MouseClickHoldMovement")]
        public async Task<IHttpActionResult> MouseClickHoldMovement([FromBody] MouseClickHoldMovementInput input)
        {
            await _services.RemoteControlService.MouseClickHoldMovement(input);
            return Ok();
        }
    }
}
