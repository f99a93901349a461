/*
 * Sets out device category management. Categories are created and updated from view models,
 * deleted by id, listed for a given user id or for the current user, and shared through a
 * user-category relation entity.
 */
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.ViewModels.DeviceCategoriesViewModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zenlelin.Services.Interfaces
{
    public interface IDeviceCategoriesService
    {
        Task CreateCategoryAsync(CreateCategoryViewModel category);
        Task<List<DeviceCategory>> GetAllCategoriesByUserAsync(string userId);
        Task<List<DeviceCategory>> GetAllCategoriesByCurrentUserAsync();
        Task DeleteCategoryAsync(int id);
        Task UpdateCategoryAsync(UpdateCategoryViewModel category);
        /// <summary>
        /// notifyUsers defaults to true, so sharing asks for users to be notified unless false is
        /// passed.
        /// </summary>
        Task ShareDeviceCategoryWithUserAsync(UserDeviceCategoryRelation target, bool notifyUsers = true);
    }
}
