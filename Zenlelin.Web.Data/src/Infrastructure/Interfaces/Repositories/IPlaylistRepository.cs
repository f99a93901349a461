using System.Collections.Generic;
using System.Threading.Tasks;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.ShortModels;
using Zenlelin.Domain.Core.ViewModels.PlaylistViewModels;

namespace Zenlelin.Infrastructure.Interfaces.Repositories
{
    public interface IPlaylistRepository
    {
        Task<Playlist> GetOneAsync(int id);
        Task<PlaylistShortModel> GetOneShortModelAsync(int id);
        Task<IEnumerable<EditUserPlaylistViewModel>> GetPlaylistsOwnedByUsersAsync(List<string> userIds);
        /// <summary>
        /// allowDisabled defaults to false here and in the other playlist selects, so disabled
        /// playlists are left out unless asked for.
        /// </summary>
        Task<IEnumerable<Playlist>> GetPlaylistsOwnedByUserAsync(string IdUser, bool allowDisabled = false);
        Task<IEnumerable<Playlist>> GetByCompanyAsync(int CompanyId, bool allowDisabled = false);
        Task<IEnumerable<EditUserPlaylistViewModel>> GetPlaylistsSharedWithUsersAsync(List<string> userIds);
        Task<IEnumerable<Playlist>> GetPlaylistsSharedWithUserAsync(string IdUser, bool allowDisabled = false, bool isShortModel = false);
        Task<IEnumerable<string>> GetUserIdsWhomeAllPlaylistsAreSharedFromUserAsync(string creatorId);
        Task<IEnumerable<string>> GetUserIdsWhoseAllPlaylistsAreSharedToUserAsync(string consumerId);
        Task AddUserIdsWhomeAllPlaylistsAreSharedFromUserAsync(string creatorId, string consumerId);
        /// <summary>
        /// This overload removes only the sharings from the listed creators to one consumer. The
        /// other removes every sharing made by one creator.
        /// </summary>
        Task RemoveUserAllPlaylistsSharingsAsync(string consumerId, IEnumerable<string> creatorsIds);
        Task RemoveUserAllPlaylistsSharingsAsync(string creatorId);
        Task<IEnumerable<Playlist>> GetPlaylistsByUserAsync(string IdUser, bool allowDisabled = false);
        Task<IEnumerable<Playlist>> GetPlaylistsByLocationAsync(string physicalAddress, bool allowDisabled = false);
        Task DeleteAsync(int[] ids);
        Task UpdateAsync(Playlist entity);
        Task<int> AddAsync(Playlist entity);
        Task<bool> CheckUserPlaylistAccessAsync(string userId, int playlistId);
        Task<IEnumerable<UserPlaylistRelation>> SelectUserPlaylistsRelationsByUserAsync(string uid);
        Task RemoveUserPlaylistsRelationsByUserAsync(string uid);
        Task<IEnumerable<string>> DeletePlaylistsByUser(string uid);
        Task<IEnumerable<UserPlaylistRelation>> SelectUserPlaylistsRelationsByPlaylistAsync(int pid);
        Task UpdateUserPlaylistRelationsAsync(string uid, List<int> actualPlaylistKeys);
        /// <summary>
        /// Both relation methods take params arrays, so one call can carry several relations.
        /// </summary>
        Task AddUserPlaylistRelationsAsync(params UserPlaylistRelation[] relationsToAdd);
        Task RemoveUserPlaylistRelationsAsync(params UserPlaylistRelation[] relationsToRemove);
        /// <summary>
        /// Each SelectUsers and GetSharedPlaylistDirectories method has a synchronous twin with the
        /// same parameters, and both must be kept in step.
        /// </summary>
        IEnumerable<string> SelectUsersRelatedToPlaylistSharingConsidered(int playlistId, bool includeOwner = true);
        Task<IEnumerable<string>> SelectUsersRelatedToPlaylistSharingConsideredAsync(int playlistId, bool includeOwner = true);
        IEnumerable<ApplicationUser> SelectUsersRelatedToPlaylistSharingNotConsidered(int playlistId);
        Task<IEnumerable<ApplicationUser>> SelectUsersRelatedToPlaylistSharingNotConsideredAsync(int playlistId);
        IEnumerable<string> GetSharedPlaylistDirectories();
        Task<IEnumerable<string>> GetSharedPlaylistDirectoriesAsync();
        Task SharePlaylistWithAllUsersAsync(int playlistId);
    }
}
