/*
 * Sets out monitor tags. It reads them by user, id or monitor key, creates and updates them from
 * view models returning the result, deletes them by id, assigns and unassigns them on monitors,
 * groups them by user, and asks a web user to refresh their tags.
 */
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.Common.MonitorKey;
using Zenlelin.Domain.Core.ViewModels.MonitorTagViewModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zenlelin.Services.Interfaces
{
    public interface IMonitorTagService
    {
        /// <summary>
        /// userId defaults to null.
        /// </summary>
        Task<IEnumerable<MonitorTagViewModel>> GetAllMonitorTagsByUserAsync(string userId = null);
        Task<MonitorTagViewModel> GetMonitorTagByIdAsync(int monitorTagId);
        Task<IEnumerable<MonitorTagViewModel>> GetMonitorTagsByMonitorKeyAsync(MonitorKey monitorKey);

        Task<MonitorTagViewModel> CreateMonitorTagAsync(CreateMonitorTagViewModel createMonitorTagViewModel);
        Task<MonitorTagViewModel> UpdateMonitorTagAsync(UpdateMonitorTagViewModel updateMonitorTagViewModel);
        Task DeleteMonitorTagAsync(int monitorTagId);
        /// <summary>
        /// Assigning and unassigning take the same AssignMonitorTagViewModel type.
        /// </summary>
        Task AssignMonitorTagToMonitorAsync(AssignMonitorTagViewModel assignMonitorTagViewModel);
        Task UnAssignMonitorTagFromMonitorAsync(AssignMonitorTagViewModel assignMonitorTagViewModel);

        /// <summary>
        /// Both grouping calls take no argument and return MonitorTagsByUserViewModel items.
        /// </summary>
        Task<IEnumerable<MonitorTagsByUserViewModel>> GetAllMonitorTagsGroupedByUsersAsync();
        Task<IEnumerable<MonitorTagsByUserViewModel>> GetAllMonitorTagsGroupedByUserAsync();

        Task RequestWebUserToRefreshMonitorTagsAsync(string uid);
    }
}
