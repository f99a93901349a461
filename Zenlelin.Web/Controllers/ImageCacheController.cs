using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using Zenlelin.Domain.Core.RealtimeInteraction.ReceivedDataModels;

namespace Zenlelin.Web.Controllers
{
    /// <summary>The agents' screen reports and snapshots, kept by the monitor cache.</summary>
    [Authorize]
    [RoutePrefix("ImageCache")]
    public class ImageCacheController : ApiController
    {
        /// <summary>
        /// This prefix has no api/ segment, so routes are ImageCache/Post and so on. MonitorCache
        /// is reached statically, so every request shares it.
        /// </summary>
        [HttpPost]
        [Route("Post")]
        public IHttpActionResult Post([FromBody] ScreenFramesContainer screensInfo)
        {
            ServiceFactory.MonitorCache.CacheScreens(screensInfo);
            return Ok();
        }

        [HttpPost]
        [Route("PostImage")]
        public IHttpActionResult PostImage([FromBody] ClientScreenImage screenImage)
        {
            ServiceFactory.MonitorCache.CacheScreenImage(screenImage);
            return Ok();
        }

        /// <summary>
        /// Both values come from the query string. interval has no default and is passed on
        /// unchecked.
        /// </summary>
        [HttpPost]
        [Route("ChangeCachePolicy")]
        public IHttpActionResult ChangeCachePolicy(int interval, string physicalAddress)
        {
            ServiceFactory.MonitorCache.ChangeCachePolicy(interval, physicalAddress);
            return Ok();
        }

        [HttpPost]
        [Route("ScreenCacheChanged")]
        public IHttpActionResult ScreenCacheChanged(string groupName)
        {
            ServiceFactory.MonitorCache.OnCacheChanged(groupName);
            return Ok();
        }

        /// <summary>The last snapshot of a screen (JPEG); 404 when none was sent.</summary>
        [HttpGet]
        [Route("Get")]
        public HttpResponseMessage Get(string physicalAddress, string screenId, int screenIndex = 0)
        {
            // screenIndex is 0 when the query omits it. A null result means nothing is cached
            // under that address, screen and index.
            var image = ServiceFactory.MonitorCache.GetScreenImage(physicalAddress, screenId, screenIndex);
            if (image == null)
            {
                return Request.CreateResponse(HttpStatusCode.NotFound);
            }
            // The bytes are labelled image/jpeg without being inspected, so the cache must hold
            // JPEG data.
            var response = new HttpResponseMessage(HttpStatusCode.OK) { Content = new ByteArrayContent(image) };
            response.Content.Headers.ContentType = new MediaTypeHeaderValue("image/jpeg");
            return response;
        }
    }
}
