using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.ViewModels.DeviceCategoriesViewModels;
using Zenlelin.Infrastructure.Interfaces.Repositories;
using Zenlelin.Web.Data.Helpers;
using Zenlelin.Web.Data.Repositories.Base;

namespace Zenlelin.Web.Data.Repositories
{
    /// <summary>
    /// Device categories and the users they are shared with.
    /// </summary>
    public class DeviceCategoryRepository : GenericRepository<DeviceCategory>, IDeviceCategoryRepository
    {
        public DeviceCategoryRepository(string connectionString)
            : base(connectionString)
        {
        }

        public async Task<DeviceCategory> GetOneAsync(int id)
        {
            // Null when no category has this id.
            return (await SelectDeviceCategoriesAsync(id, null)).FirstOrDefault();
        }

        public async Task<IEnumerable<DeviceCategory>> GetByUserAsync(string userId)
        {
            return await SelectDeviceCategoriesAsync(null, userId);
        }

        /// <summary>
        /// A category has nothing beyond what a list shows, so this is GetByUserAsync.
        /// </summary>
        public async Task<IEnumerable<DeviceCategory>> GetShortModelByUserAsync(string userId)
        {
            return await SelectDeviceCategoriesAsync(null, userId);
        }

        /// <summary>
        /// An Id of 0 inserts; the stored row comes back with its new Id.
        /// </summary>
        public async Task<DeviceCategory> AddAsync(DeviceCategory entity)
        {
            return await SetDeviceCategoryAsync(entity);
        }

        public async Task<DeviceCategory> UpdateAsync(DeviceCategory entity)
        {
            return await SetDeviceCategoryAsync(entity);
        }

        public async Task DeleteAsync(int[] ids)
        {
            var paramss = new DynamicParameters();
            paramss.Add("@Ids", ParametersPreprocess.JoinIds(ids));
            paramss.Add("@schema", DataConstants.DefaultSchema);
            paramss.Add("@table", "_DeviceCategories");

            await DbManager.DataExecAsync("usp_Delete_Generic", paramss);
        }

        public async Task<bool> CheckUserDeviceCategoryAccessAsync(string userId, int categoryId)
        {
            var paramss = new DynamicParameters();
            paramss.Add("@UserId", userId);
            paramss.Add("@CategoryId", categoryId);

            // No row reads as false.
            return await DbManager.DataSingleAsync<bool>("usp_Check_User_for_DeviceCategory_Permission", paramss);
        }

        public async Task<IEnumerable<UserDeviceCategoryRelation>> SelectUserDeviceCategoriesAssignmentsByUserAsync(string userId)
        {
            var paramss = new DynamicParameters();
            paramss.Add("@UserId", userId);
            paramss.Add("@CategoryId", null);

            return await DbManager.DataQueryAsync<UserDeviceCategoryRelation>("usp_Relation_Select_UserDeviceCategories", paramss);
        }

        /// <summary>
        /// Relations are added one call at a time; a relation that already exists must be left as
        /// it is by the procedure.
        /// </summary>
        public async Task AddUserDeviceCategoryRelationsAsync(params UserDeviceCategoryRelation[] relationsToAdd)
        {
            foreach (var relation in relationsToAdd)
            {
                await DbManager.DataExecAsync("usp_Relation_Set_UserDeviceCategory", RelationParameters(relation));
            }
        }

        public async Task RemoveUserDeviceCategoryRelationsAsync(params UserDeviceCategoryRelation[] relationsToRemove)
        {
            foreach (var relation in relationsToRemove)
            {
                await DbManager.DataExecAsync("usp_Relation_Remove_UserDeviceCategory", RelationParameters(relation));
            }
        }

        /// <summary>
        /// Ids of the users who share at least one category with the given user.
        /// </summary>
        public async Task<IEnumerable<string>> SelectUserIdsRelatedToUserCategoryByUserIdAsync(string userId)
        {
            var paramss = new DynamicParameters();
            paramss.Add("@UserId", userId);

            return await DbManager.DataQueryAsync<string>("usp_Select_UsersIds_RelatedToUserDeviceCategories", paramss);
        }

        /// <summary>
        /// Ids of the users the category is shared with; a null category gives none.
        /// </summary>
        public async Task<IEnumerable<string>> SelectUsersRelatedToDeviceCategorySharingConsideredAsync(int? categoryId)
        {
            var paramss = new DynamicParameters();
            paramss.Add("@CategoryId", categoryId);

            return await DbManager.DataQueryAsync<string>("usp_Select_UsersIds_RelatedToDeviceCategory", paramss);
        }

        private async Task<DeviceCategory> SetDeviceCategoryAsync(DeviceCategory entity)
        {
            var paramss = new DynamicParameters();
            paramss.Add("@Id", entity.Id);
            paramss.Add("@Name", entity.Name);
            paramss.Add("@Description", entity.Description);
            paramss.Add("@Color", entity.Color);

            return await DbManager.DataSingleAsync<DeviceCategory>("usp_Set_DeviceCategory", paramss);
        }

        /// <summary>
        /// One procedure serves both lookups: by category id, or by user when the id is null.
        /// </summary>
        private async Task<IEnumerable<DeviceCategory>> SelectDeviceCategoriesAsync(int? id, string userId)
        {
            var paramss = new DynamicParameters();
            paramss.Add("@Id", id);
            paramss.Add("@UserId", userId);

            return await DbManager.DataQueryAsync<DeviceCategory>("usp_Select_DeviceCategories", paramss);
        }

        private static DynamicParameters RelationParameters(UserDeviceCategoryRelation relation)
        {
            var paramss = new DynamicParameters();
            paramss.Add("@UserId", relation.UserId);
            paramss.Add("@CategoryId", relation.CategoryId);

            return paramss;
        }
    }
}
