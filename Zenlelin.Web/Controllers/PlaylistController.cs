using System.Threading.Tasks;
using System.Web.Http;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.ViewModels.PlaylistViewModels;

namespace Zenlelin.Web.Controllers
{
    [Authorize]
    [RoutePrefix("api/Playlist")]
    public class PlaylistController : ApiController
    {
        private readonly ServiceFactory _services = new ServiceFactory();

        /// <summary>
        /// The int constraint makes a non-numeric segment fail to match, so GET api/Playlist/5
        /// reaches this action. The named GET routes below never collide with it.
        /// </summary>
        [HttpGet]
        [Route("{id:int}")]
        public async Task<IHttpActionResult> Get(int id)
        {
            return Ok(await _services.PlaylistService.GetPlaylistByIdAsync(id));
        }

        [HttpPost]
        [Route("AddPlaylist")]
        public async Task<IHttpActionResult> AddPlaylist([FromBody] CreatePlaylistViewModel createPlaylistViewModel)
        {
            // The service's result becomes the 200 body.
            return Ok(await _services.PlaylistService.AddPlaylistAsync(createPlaylistViewModel));
        }

        /// <summary>
        /// Deletion is a POST with the id in the query string, not in the body.
        /// </summary>
        [HttpPost]
        [Route("DeletePlaylist")]
        public async Task<IHttpActionResult> DeletePlaylist(int id)
        {
            await _services.PlaylistService.DeletePlaylistAsync(id);
            return Ok();
        }

        [HttpGet]
        [Route("GetPlaylistItemById")]
        public async Task<IHttpActionResult> GetPlaylistItemById(int id)
        {
            return Ok(await _services.PlaylistService.GetPlaylistItemByIdAsync(id));
        }

        [HttpGet]
        [Route("GetPlaylistsByUser")]
        public async Task<IHttpActionResult> GetPlaylistsByUser(string uid)
        {
            return Ok(await _services.PlaylistService.GetPlaylistsByUserAsync(uid));
        }

        /// <summary>
        /// There is no input, so the service alone decides which company's playlists come back.
        /// </summary>
        [HttpGet]
        [Route("GetUserPlaylistsByCompany")]
        public async Task<IHttpActionResult> GetUserPlaylistsByCompany()
        {
            return Ok(await _services.PlaylistService.GetUserPlaylistsByCompanyAsync());
        }

        [HttpGet]
        [Route("GetOwnedPlaylistsByUserId")]
        public async Task<IHttpActionResult> GetOwnedPlaylistsByUserId(string userId)
        {
            return Ok(await _services.PlaylistService.GetOwnedPlaylistsByUserIdAsync(userId));
        }

        [HttpGet]
        [Route("GetUserPlaylists")]
        public async Task<IHttpActionResult> GetUserPlaylists()
        {
            // Also takes no parameters, so the result depends only on the service's own context.
            return Ok(await _services.PlaylistService.GetUserPlaylistsAsync());
        }

        [HttpPost]
        [Route("UpdatePlaylist")]
        public async Task<IHttpActionResult> UpdatePlaylist([FromBody] UpdatePlaylistViewModel updatePlaylistViewModel)
        {
            return Ok(await _services.PlaylistService.UpdatePlaylistAsync(updatePlaylistViewModel));
        }

        /// <summary>
        /// Sharing and discarding take the same relation shape from the body.
        /// </summary>
        [HttpPost]
        [Route("SharePlaylistWithUser")]
        public async Task<IHttpActionResult> SharePlaylistWithUser([FromBody] UserPlaylistRelation target)
        {
            await _services.PlaylistService.SharePlaylistWithUserAsync(target);
            return Ok();
        }

        [HttpPost]
        [Route("DiscardPlaylistFromUser")]
        public async Task<IHttpActionResult> DiscardPlaylistFromUser([FromBody] UserPlaylistRelation target)
        {
            await _services.PlaylistService.DiscardPlaylistFromUserAsync(target);
            return Ok();
        }

        [HttpPost]
        [Route("RequestWebUserToRefreshPlaylists")]
        public async Task<IHttpActionResult> RequestWebUserToRefreshPlaylists(string uid)
        {
            await _services.PlaylistService.RequestWebUserToRefreshPlaylistsAsync(uid);
            return Ok();
        }

        /// <summary>
        /// Unlike DeletePlaylist, the id here is a string read from the query string.
        /// </summary>
        [HttpPost]
        [Route("DeletePlaylistByUser")]
        public async Task<IHttpActionResult> DeletePlaylistByUser(string id)
        {
            await _services.PlaylistService.DeletePlaylistByUserAsync(id);
            return Ok();
        }
    }
}
