using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using Zenlelin.Domain.Core.Common.MonitorKey;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.ViewModels.AccountViewModels.UserModels;
using Zenlelin.Infrastructure.Interfaces.Repositories;
using Zenlelin.Web.Data.Helpers;
using Zenlelin.Web.Data.Repositories.Base;

namespace Zenlelin.Web.Data.Repositories
{
    /// <summary>
    /// Monitor tags, the monitors they are assigned to and the users they are shared with.
    /// </summary>
    public class MonitorTagRepository : GenericRepository<MonitorTag>, IMonitorTagRepository
    {
        public MonitorTagRepository(string connectionString)
            : base(connectionString)
        {
        }

        #region Select

        public async Task<MonitorTag> GetMonitorTagByIdAsync(int monitorTagId)
        {
            // Null when no tag has this id.
            return (await SelectMonitorTagsAsync(monitorTagId, null, true, true)).FirstOrDefault();
        }

        /// <summary>
        /// The tags the user created together with those shared with the user.
        /// </summary>
        public async Task<IEnumerable<MonitorTag>> GetAllMonitorTagsByUserIdAsync(string userId)
        {
            return await SelectMonitorTagsAsync(null, userId, true, true);
        }

        public async Task<IEnumerable<MonitorTag>> GetAllOwnedMonitorTagsByUserIdAsync(string userId)
        {
            return await SelectMonitorTagsAsync(null, userId, true, false);
        }

        public async Task<IEnumerable<MonitorTag>> GetAllSharedMonitorTagsByUserIdAsync(string userId)
        {
            return await SelectMonitorTagsAsync(null, userId, false, true);
        }

        /// <summary>
        /// All the users' ids go in one call, joined into one string.
        /// </summary>
        public async Task<IEnumerable<MonitorTag>> GetMonitorTagsOwnedByUsersAsync(List<string> userIds)
        {
            return await BulkSelectMonitorTagsAsync(userIds, true, false);
        }

        public async Task<IEnumerable<MonitorTag>> GetMonitorTagsSharedWithUsersAsync(List<string> userIds)
        {
            return await BulkSelectMonitorTagsAsync(userIds, false, true);
        }

        public async Task<IEnumerable<MonitorTag>> GetMonitorTagsByMonitorKeyAsync(MonitorKey monitorKey)
        {
            var paramss = new DynamicParameters();
            paramss.Add("@MachinePhysicalAddress", monitorKey.MachinePhysicalAddress);
            paramss.Add("@MonitorHandler", monitorKey.MonitorHandler);

            return await DbManager.DataQueryAsync<MonitorTag>("usp_Select_MonitorTags_By_MonitorKey", paramss);
        }

        public async Task<IEnumerable<MonitorKey>> GetAssignedMonitorKeysByMonitorTagIdAsync(int monitorTagId)
        {
            var paramss = new DynamicParameters();
            paramss.Add("@MonitorTagId", monitorTagId);

            return await DbManager.DataQueryAsync<MonitorKey>("usp_Select_MonitorKeys_By_MonitorTagId", paramss);
        }

        public async Task<IEnumerable<GeneralUserInfoViewModel>> GetSharedUserInfosByMonitorTagIdAsync(int monitorTagId)
        {
            var paramss = new DynamicParameters();
            paramss.Add("@MonitorTagId", monitorTagId);

            return await DbManager.DataQueryAsync<GeneralUserInfoViewModel>("usp_Select_Users_By_MonitorTag", paramss);
        }

        /// <summary>
        /// Ids of the tag's creator and of the users the tag is shared with.
        /// </summary>
        public async Task<IEnumerable<string>> SelectUsersRelatedToMonitorTagSharingConsideredAsync(int monitorTagId)
        {
            var paramss = new DynamicParameters();
            paramss.Add("@MonitorTagId", monitorTagId);

            return await DbManager.DataQueryAsync<string>("usp_Select_UsersIds_RelatedToMonitorTag_SharingConsidered", paramss);
        }

        public async Task<bool> DoesMonitorTagExistAsync(int monitorTagId)
        {
            var paramss = new DynamicParameters();
            paramss.Add("@Id", monitorTagId);

            // No row reads as false.
            return await DbManager.DataSingleAsync<bool>("usp_Check_MonitorTag_Exists", paramss);
        }

        public async Task<bool> DoesUserHavePermissionToMonitorTagAsync(int monitorTagId, string userId)
        {
            var paramss = new DynamicParameters();
            paramss.Add("@MonitorTagId", monitorTagId);
            paramss.Add("@UserId", userId);

            return await DbManager.DataSingleAsync<bool>("usp_Check_User_for_MonitorTag_Permission", paramss);
        }

        #endregion

        #region Create, update, delete

        /// <summary>
        /// The tag's Id is 0, so the procedure inserts it; returns the new tag's id.
        /// </summary>
        public async Task<int> CreateMonitorTagAsync(MonitorTag monitorTag)
        {
            return await SetMonitorTagAsync(monitorTag);
        }

        /// <summary>
        /// Every stored field is written as given; a null creator keeps the stored one.
        /// </summary>
        public async Task UpdateMonitorTagAsync(MonitorTag monitorTag)
        {
            await SetMonitorTagAsync(monitorTag);
        }

        /// <summary>
        /// The tag's monitor and user relations go with it.
        /// </summary>
        public async Task DeleteMonitorTagAsync(int monitorTagId)
        {
            var paramss = new DynamicParameters();
            paramss.Add("@Ids", ParametersPreprocess.JoinIds(new[] { monitorTagId }));
            paramss.Add("@schema", DataConstants.DefaultSchema);
            paramss.Add("@table", "_MonitorTags");

            await DbManager.DataExecAsync("usp_Delete_Generic", paramss);
        }

        /// <summary>
        /// A null playlist id takes the PDF playlist off the tag.
        /// </summary>
        public async Task AssignPdfPlaylistToMonitorTagAsync(int monitorTagId, int? pdfPlaylistId)
        {
            var paramss = new DynamicParameters();
            paramss.Add("@MonitorTagId", monitorTagId);
            paramss.Add("@IdAssignedPdfPlaylist", pdfPlaylistId);

            await DbManager.DataExecAsync("usp_Update_MonitorTag_PdfPlaylist", paramss);
        }

        /// <summary>
        /// The delay is in seconds.
        /// </summary>
        public async Task SetPdfPlaylistDelayToMonitorTagAsync(int monitorTagId, int delay)
        {
            var paramss = new DynamicParameters();
            paramss.Add("@MonitorTagId", monitorTagId);
            paramss.Add("@StartDelay", delay);

            await DbManager.DataExecAsync("usp_Update_MonitorTag_StartDelay", paramss);
        }

        #endregion

        #region Monitors

        /// <summary>
        /// One call per monitor; a monitor that already has the tag must be left as it is by the
        /// procedure.
        /// </summary>
        public async Task AssignMonitorTagToMonitorsAsync(int monitorTagId, IEnumerable<MonitorKey> monitorKeys)
        {
            foreach (var monitorKey in monitorKeys)
            {
                await DbManager.DataExecAsync("usp_Relation_Set_MonitorTagMonitor", MonitorRelationParameters(monitorTagId, monitorKey));
            }
        }

        public async Task UnAssignMonitorTagFromMonitorsAsync(int monitorTagId, IEnumerable<MonitorKey> monitorKeys)
        {
            foreach (var monitorKey in monitorKeys)
            {
                await DbManager.DataExecAsync("usp_Relation_Remove_MonitorTagMonitor", MonitorRelationParameters(monitorTagId, monitorKey));
            }
        }

        #endregion

        #region Sharing

        /// <summary>
        /// Shares the tag with every other user of its creator's company.
        /// </summary>
        public async Task ShareMonitorTagWithAllUsersAsync(int monitorTagId)
        {
            var paramss = new DynamicParameters();
            paramss.Add("@MonitorTagId", monitorTagId);

            await DbManager.DataExecAsync("usp_Share_MonitorTagWithAllUsers", paramss);
        }

        public async Task ShareMonitorTagWithUsersAsync(int monitorTagId, IEnumerable<string> userIds)
        {
            var relations = userIds.Select(userId => new UserMonitorTagRelation { UserId = userId, MonitorTagId = monitorTagId });

            await AddUserMonitorTagRelationsAsync(relations.ToArray());
        }

        public async Task UnShareMonitorTagFromAllUsersAsync(int monitorTagId)
        {
            await DeleteUserMonitorTagsAsync(null, monitorTagId);
        }

        /// <summary>
        /// Takes away every tag shared with the user; the tags the user created stay.
        /// </summary>
        public async Task UnShareAllMonitorTagsFromUserAsync(string userId)
        {
            await DeleteUserMonitorTagsAsync(userId, null);
        }

        public async Task<IEnumerable<UserMonitorTagRelation>> SelectUserMonitorTagsRelationsByUserAsync(string userId)
        {
            return await SelectUserMonitorTagsRelationsAsync(userId, null);
        }

        public async Task<IEnumerable<UserMonitorTagRelation>> SelectUserMonitorTagsRelationsByMonitorTagAsync(int monitorTagId)
        {
            return await SelectUserMonitorTagsRelationsAsync(null, monitorTagId);
        }

        /// <summary>
        /// Relations are added one call at a time, in array order. An empty array does nothing.
        /// </summary>
        public async Task AddUserMonitorTagRelationsAsync(params UserMonitorTagRelation[] relationsToAdd)
        {
            foreach (var relation in relationsToAdd)
            {
                await DbManager.DataExecAsync("usp_Relation_Set_UserMonitorTag", UserRelationParameters(relation));
            }
        }

        public async Task RemoveUserMonitorTagRelationsAsync(params UserMonitorTagRelation[] relationsToRemove)
        {
            foreach (var relation in relationsToRemove)
            {
                await DbManager.DataExecAsync("usp_Relation_Remove_UserMonitorTag", UserRelationParameters(relation));
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// An Id of 0 inserts, any other Id updates; the procedure returns the tag's id.
        /// </summary>
        private async Task<int> SetMonitorTagAsync(MonitorTag monitorTag)
        {
            var paramss = new DynamicParameters();
            paramss.Add("@Id", monitorTag.Id);
            paramss.Add("@Title", monitorTag.Title);
            paramss.Add("@Description", monitorTag.Description);
            paramss.Add("@Color", monitorTag.Color);
            paramss.Add("@IsShared", monitorTag.IsShared);
            paramss.Add("@CreatorUserId", monitorTag.CreatorUserId);
            paramss.Add("@IdAssignedPdfPlaylist", monitorTag.IdAssignedPdfPlaylist);
            paramss.Add("@StartDelay", monitorTag.StartDelay);

            return await DbManager.DataInsertAsync("usp_Set_MonitorTag", paramss);
        }

        /// <summary>
        /// Removes the user's shares when only the user is given, the tag's when only the tag is.
        /// </summary>
        private async Task DeleteUserMonitorTagsAsync(string userId, int? monitorTagId)
        {
            var paramss = new DynamicParameters();
            paramss.Add("@UserId", userId);
            paramss.Add("@MonitorTagId", monitorTagId);

            await DbManager.DataExecAsync("usp_Delete_UserMonitorTags", paramss);
        }

        /// <summary>
        /// By tag id, or by user when the id is null; the two flags choose the tags the user
        /// created and those shared with the user.
        /// </summary>
        private async Task<IEnumerable<MonitorTag>> SelectMonitorTagsAsync(int? id, string userId, bool userOwnedEnabled, bool userSharedEnabled)
        {
            var paramss = new DynamicParameters();
            paramss.Add("@Id", id);
            paramss.Add("@UserId", userId);
            paramss.Add("@UserOwnedEnabled", userOwnedEnabled);
            paramss.Add("@UserSharedEnabled", userSharedEnabled);

            return await DbManager.DataQueryAsync<MonitorTag>("usp_Select_MonitorTags", paramss);
        }

        private async Task<IEnumerable<MonitorTag>> BulkSelectMonitorTagsAsync(List<string> userIds, bool userOwnedEnabled, bool userSharedEnabled)
        {
            var paramss = new DynamicParameters();
            paramss.Add("@UserIds", userIds.JoinIds());
            paramss.Add("@UserOwnedEnabled", userOwnedEnabled);
            paramss.Add("@UserSharedEnabled", userSharedEnabled);

            return await DbManager.DataQueryAsync<MonitorTag>("usp_BulkSelect_MonitorTags", paramss);
        }

        private async Task<IEnumerable<UserMonitorTagRelation>> SelectUserMonitorTagsRelationsAsync(string userId, int? monitorTagId)
        {
            var paramss = new DynamicParameters();
            paramss.Add("@UserId", userId);
            paramss.Add("@MonitorTagId", monitorTagId);

            return await DbManager.DataQueryAsync<UserMonitorTagRelation>("usp_Relation_Select_UserMonitorTags", paramss);
        }

        private static DynamicParameters MonitorRelationParameters(int monitorTagId, MonitorKey monitorKey)
        {
            var paramss = new DynamicParameters();
            paramss.Add("@MonitorTagId", monitorTagId);
            paramss.Add("@MachinePhysicalAddress", monitorKey.MachinePhysicalAddress);
            paramss.Add("@MonitorHandler", monitorKey.MonitorHandler);

            return paramss;
        }

        private static DynamicParameters UserRelationParameters(UserMonitorTagRelation relation)
        {
            var paramss = new DynamicParameters();
            paramss.Add("@UserId", relation.UserId);
            paramss.Add("@MonitorTagId", relation.MonitorTagId);

            return paramss;
        }

        #endregion
    }
}
