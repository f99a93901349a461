using System.Collections.Generic;
using System.Threading.Tasks;
using Zenlelin.Domain.Core.Common.MonitorKey;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.ViewModels.AccountViewModels.UserModels;

namespace Zenlelin.Infrastructure.Interfaces.Repositories
{
    public interface IMonitorTagRepository
    {
        /// <summary>
        /// Tags are keyed by an int id, while the monitors they group are identified by MonitorKey.
        /// </summary>
        Task<MonitorTag> GetMonitorTagByIdAsync(int monitorTagId);
        Task<IEnumerable<MonitorTag>> GetAllMonitorTagsByUserIdAsync(string userId);
        Task<IEnumerable<MonitorTag>> GetAllOwnedMonitorTagsByUserIdAsync(string userId);
        Task<IEnumerable<MonitorTag>> GetAllSharedMonitorTagsByUserIdAsync(string userId);
        Task<IEnumerable<MonitorTag>> GetMonitorTagsOwnedByUsersAsync(List<string> userIds);
        Task<IEnumerable<MonitorTag>> GetMonitorTagsSharedWithUsersAsync(List<string> userIds);
        Task<IEnumerable<MonitorTag>> GetMonitorTagsByMonitorKeyAsync(MonitorKey monitorKey);
        /// <summary>
        /// Returns an int, the created tag's id.
        /// </summary>
        Task<int> CreateMonitorTagAsync(MonitorTag monitorTag);
        Task UpdateMonitorTagAsync(MonitorTag monitorTag);
        Task DeleteMonitorTagAsync(int monitorTagId);
        /// <summary>
        /// Existence and permission are separate checks, so a caller needing both makes two calls.
        /// </summary>
        Task<bool> DoesMonitorTagExistAsync(int monitorTagId);
        Task<bool> DoesUserHavePermissionToMonitorTagAsync(int monitorTagId, string userId);
        Task AssignMonitorTagToMonitorsAsync(int monitorTagId, IEnumerable<MonitorKey> monitorKeys);
        Task UnAssignMonitorTagFromMonitorsAsync(int monitorTagId, IEnumerable<MonitorKey> monitorKeys);
        Task<IEnumerable<MonitorKey>> GetAssignedMonitorKeysByMonitorTagIdAsync(int monitorTagId);
        /// <summary>
        /// pdfPlaylistId is nullable, so null is an accepted value.
        /// </summary>
        Task AssignPdfPlaylistToMonitorTagAsync(int monitorTagId, int? pdfPlaylistId);
        Task SetPdfPlaylistDelayToMonitorTagAsync(int monitorTagId, int delay);
        Task<IEnumerable<GeneralUserInfoViewModel>> GetSharedUserInfosByMonitorTagIdAsync(int monitorTagId);
        Task<IEnumerable<string>> SelectUsersRelatedToMonitorTagSharingConsideredAsync(int monitorTagId);
        Task ShareMonitorTagWithAllUsersAsync(int monitorTagId);
        Task ShareMonitorTagWithUsersAsync(int monitorTagId, IEnumerable<string> userIds);
        /// <summary>
        /// Removes sharing by tag, whereas UnShareAllMonitorTagsFromUserAsync removes it by user.
        /// </summary>
        Task UnShareMonitorTagFromAllUsersAsync(int monitorTagId);
        Task UnShareAllMonitorTagsFromUserAsync(string userId);
        Task<IEnumerable<UserMonitorTagRelation>> SelectUserMonitorTagsRelationsByUserAsync(string userId);
        Task<IEnumerable<UserMonitorTagRelation>> SelectUserMonitorTagsRelationsByMonitorTagAsync(int monitorTagId);
        /// <summary>
        /// params arrays accept one relation or many in a single call.
        /// </summary>
        Task AddUserMonitorTagRelationsAsync(params UserMonitorTagRelation[] relationsToAdd);
        Task RemoveUserMonitorTagRelationsAsync(params UserMonitorTagRelation[] relationsToRemove);
    }
}
