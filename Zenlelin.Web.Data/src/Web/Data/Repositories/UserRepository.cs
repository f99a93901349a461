using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.ViewModels.AccountViewModels.UserModels;
using Zenlelin.Infrastructure.Interfaces.Repositories;
using Zenlelin.Web.Data.Helpers;
using Zenlelin.Web.Data.Repositories.Base;

namespace Zenlelin.Web.Data.Repositories
{
    /// <summary>
    /// User data kept beside the Identity store: roles by number, relogin marks, API tokens and
    /// legal consent.
    /// </summary>
    public class UserRepository : GenericRepository<ApplicationUser>, IUserRepository
    {
        public UserRepository(string connectionString)
            : base(connectionString)
        {
        }

        public async Task<bool> CheckUserIsAdmin(string userId)
        {
            var paramss = new DynamicParameters();
            paramss.Add("@UserId", userId);

            // No row reads as false.
            return await DbManager.DataSingleAsync<bool>("usp_Check_User_Is_Admin", paramss);
        }

        /// <summary>
        /// True when something that needs a new sign-in changed for the user after the given
        /// moment, for example the moment a token was issued.
        /// </summary>
        public bool CheckUserForRelogin(string userId, DateTime dateTime)
        {
            var paramss = new DynamicParameters();
            paramss.Add("@UserId", userId);
            paramss.Add("@DateTime", dateTime);

            return DbManager.DataSingle<bool>("usp_Check_User_For_Relogin", paramss);
        }

        public async Task SetUserForceReloginAsync(string userId)
        {
            var paramss = new DynamicParameters();
            paramss.Add("@UserId", userId);

            await DbManager.DataExecAsync("usp_Set_User_Force_Relogin", paramss);
        }

        public int GetCompanyByUser(string userId)
        {
            var paramss = new DynamicParameters();
            paramss.Add("@UserId", userId);

            // An unknown user gives 0.
            return DbManager.DataSingle<int>("usp_Select_Company_By_User", paramss);
        }

        /// <summary>
        /// Ids of the users with the role, from every company.
        /// </summary>
        public IEnumerable<string> GetUsersByRole(int roleId)
        {
            return DbManager.DataQuery<string>("usp_Select_Users_By_Role", UsersByRoleParameters(roleId, null, false));
        }

        public async Task<List<string>> GetUsersByRoleAsync(int roleId, int companyId, bool onlyActive)
        {
            var userIds = await DbManager.DataQueryAsync<string>("usp_Select_Users_By_Role", UsersByRoleParameters(roleId, companyId, onlyActive));

            return userIds.ToList();
        }

        /// <summary>
        /// One row per role of each user; a user without roles has no row.
        /// </summary>
        public async Task<IEnumerable<UserRoleViewModel>> GetUsersRolesAsync(List<string> userIds)
        {
            var paramss = new DynamicParameters();
            paramss.Add("@UserIds", userIds.JoinIds());

            return await DbManager.DataQueryAsync<UserRoleViewModel>("usp_Select_Users_Roles", paramss);
        }

        public async Task<ApiToken> GetUserApiTokenByIdAsync(int apiTokenId)
        {
            // Null when no token has this id.
            return (await SelectApiTokensAsync(apiTokenId, null)).FirstOrDefault();
        }

        public async Task<List<ApiToken>> GetUserApiTokensAsync(string userId)
        {
            return (await SelectApiTokensAsync(null, userId)).ToList();
        }

        /// <summary>
        /// Only the hash is stored; the procedure returns the stored row, with its id and creation
        /// date.
        /// </summary>
        public async Task<ApiToken> AddUserApiTokenAsync(string userId, string name, string apiTokenHash)
        {
            var paramss = new DynamicParameters();
            paramss.Add("@UserId", userId);
            paramss.Add("@Name", name);
            paramss.Add("@ApiTokenHash", apiTokenHash);

            return await DbManager.DataSingleAsync<ApiToken>("usp_Create_User_ApiToken", paramss);
        }

        public async Task DeleteApiTokensAsync(int apiTokenId)
        {
            var paramss = new DynamicParameters();
            paramss.Add("@Id", apiTokenId);

            await DbManager.DataExecAsync("usp_Delete_User_ApiToken", paramss);
        }

        public async Task AcceptLegalConsentAsync(string userId)
        {
            var paramss = new DynamicParameters();
            paramss.Add("@UserId", userId);

            await DbManager.DataExecAsync("usp_Set_User_LegalConsent_Accepted", paramss);
        }

        /// <summary>
        /// One procedure serves both lookups: by token id, or by user when the id is null.
        /// </summary>
        private async Task<IEnumerable<ApiToken>> SelectApiTokensAsync(int? apiTokenId, string userId)
        {
            var paramss = new DynamicParameters();
            paramss.Add("@Id", apiTokenId);
            paramss.Add("@UserId", userId);

            return await DbManager.DataQueryAsync<ApiToken>("usp_Select_User_ApiTokens", paramss);
        }

        /// <summary>
        /// A null company selects users of every company.
        /// </summary>
        private static DynamicParameters UsersByRoleParameters(int roleId, int? companyId, bool onlyActive)
        {
            var paramss = new DynamicParameters();
            paramss.Add("@RoleId", roleId);
            paramss.Add("@CompanyId", companyId);
            paramss.Add("@OnlyActive", onlyActive);

            return paramss;
        }
    }
}
