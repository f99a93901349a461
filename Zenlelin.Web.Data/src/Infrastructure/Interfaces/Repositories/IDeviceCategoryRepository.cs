using System.Collections.Generic;
using System.Threading.Tasks;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.ViewModels.DeviceCategoriesViewModels;

namespace Zenlelin.Infrastructure.Interfaces.Repositories
{
    public interface IDeviceCategoryRepository
    {
        Task<DeviceCategory> GetOneAsync(int id);
        Task<IEnumerable<DeviceCategory>> GetByUserAsync(string userId);
        /// <summary>
        /// Same return type as GetByUserAsync, so callers cannot tell a short model from a full one
        /// by type.
        /// </summary>
        Task<IEnumerable<DeviceCategory>> GetShortModelByUserAsync(string userId);
        Task<DeviceCategory> AddAsync(DeviceCategory entity);
        Task<DeviceCategory> UpdateAsync(DeviceCategory entity);
        Task DeleteAsync(int[] ids);
        Task<bool> CheckUserDeviceCategoryAccessAsync(string userId, int categoryId);
        Task<IEnumerable<UserDeviceCategoryRelation>> SelectUserDeviceCategoriesAssignmentsByUserAsync(string userId);
        /// <summary>
        /// params arrays let callers pass one relation, several, or an existing array.
        /// </summary>
        Task AddUserDeviceCategoryRelationsAsync(params UserDeviceCategoryRelation[] relationsToAdd);
        Task RemoveUserDeviceCategoryRelationsAsync(params UserDeviceCategoryRelation[] relationsToRemove);
        Task<IEnumerable<string>> SelectUserIdsRelatedToUserCategoryByUserIdAsync(string userId);
        /// <summary>
        /// categoryId is nullable, so a call may pass no category.
        /// </summary>
        Task<IEnumerable<string>> SelectUsersRelatedToDeviceCategorySharingConsideredAsync(int? categoryId);
    }
}
