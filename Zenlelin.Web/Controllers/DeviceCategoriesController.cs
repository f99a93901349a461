using System.Threading.Tasks;
using System.Web.Http;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.ViewModels.DeviceCategoriesViewModels;

namespace Zenlelin.Web.Controllers
{
    [Authorize]
    [RoutePrefix("api/DeviceCategories")]
    public class DeviceCategoriesController : ApiController
    {
        private readonly ServiceFactory _services = new ServiceFactory();

        [HttpPost]
        [Route("CreateCategory")]
        public async Task<IHttpActionResult> CreateCategory([FromBody] CreateCategoryViewModel category)
        {
            await _services.DeviceCategoriesService.CreateCategoryAsync(category);
            return Ok();
        }

        /// <summary>
        /// userId comes from the query string. The CurrentUser variant below takes no id from the
        /// caller.
        /// </summary>
        [HttpGet]
        [Route("GetAllCategoriesByUser")]
        public async Task<IHttpActionResult> GetAllCategoriesByUser(string userId)
        {
            return Ok(await _services.DeviceCategoriesService.GetAllCategoriesByUserAsync(userId));
        }

        [HttpGet]
        [Route("GetAllCategoriesByCurrentUser")]
        public async Task<IHttpActionResult> GetAllCategoriesByCurrentUser()
        {
            return Ok(await _services.DeviceCategoriesService.GetAllCategoriesByCurrentUserAsync());
        }

        /// <summary>
        /// id must parse as an int from the query string.
        /// </summary>
        [HttpPost]
        [Route("DeleteCategory")]
        public async Task<IHttpActionResult> DeleteCategory(int id)
        {
            await _services.DeviceCategoriesService.DeleteCategoryAsync(id);
            return Ok();
        }

        [HttpPost]
        [Route("UpdateCategory")]
        public async Task<IHttpActionResult> UpdateCategory([FromBody] UpdateCategoryViewModel category)
        {
            await _services.DeviceCategoriesService.UpdateCategoryAsync(category);
            return Ok();
        }

        /// <summary>
        /// The relation is the JSON body. notifyUsers defaults to true, so callers send false to
        /// share without notifying.
        /// </summary>
        [HttpPost]
        [Route("ShareDeviceCategoryWithUser")]
        public async Task<IHttpActionResult> ShareDeviceCategoryWithUser([FromBody] UserDeviceCategoryRelation target, bool notifyUsers = true)
        {
            await _services.DeviceCategoriesService.ShareDeviceCategoryWithUserAsync(target, notifyUsers);
            return Ok();
        }
    }
}
