using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Zenlelin.Domain.Core.ViewModels.AccountViewModels.UserModels;

namespace Zenlelin.Infrastructure.Interfaces.Repositories
{
    public interface IUserRepository
    {
        Task<bool> CheckUserIsAdmin(string userId);
        /// <summary>
        /// This member, GetCompanyByUser and GetUsersByRole are synchronous, unlike the rest.
        /// </summary>
        bool CheckUserForRelogin(string userId, DateTime dateTime);
        Task SetUserForceReloginAsync(string userId);
        int GetCompanyByUser(string userId);
        IEnumerable<string> GetUsersByRole(int roleId);
        Task<List<string>> GetUsersByRoleAsync(int roleId, int companyId, bool onlyActive);
        Task<IEnumerable<UserRoleViewModel>> GetUsersRolesAsync(List<string> userIds);
        Task<ApiToken> GetUserApiTokenByIdAsync(int apiTokenId);
        Task<List<ApiToken>> GetUserApiTokensAsync(string userId);
        /// <summary>
        /// Takes only a hash of the token.
        /// </summary>
        Task<ApiToken> AddUserApiTokenAsync(string userId, string name, string apiTokenHash);
        /// <summary>
        /// Takes a single token id.
        /// </summary>
        Task DeleteApiTokensAsync(int apiTokenId);
        Task AcceptLegalConsentAsync(string userId);
    }
}
