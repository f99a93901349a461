using System.Collections.Generic;
using System.Threading.Tasks;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.Enumerations;

namespace Zenlelin.Infrastructure.Interfaces.Repositories
{
    public interface IMonitorRepository
    {
        /// <summary>
        /// All three flags have defaults, so a bare user id asks for owned and shared monitors as
        /// full models.
        /// </summary>
        Task<IEnumerable<Monitor>> GetByUserAsync(string UserId, bool selectOwned = true, bool selectShared = true, bool isShortModel = false);
        Task<IEnumerable<Monitor>> GetByCompanyAsync(int companyId);
        Task<IEnumerable<Monitor>> GetByAssignedSharedPlaylistPathAsync(string directoryPath);
        Task<IEnumerable<Monitor>> GetFullscreenAsync();
        IEnumerable<Monitor> GetFullscreen();
        /// <summary>
        /// Monitors are keyed by the pair of monitor handler and MAC address. The order varies:
        /// handler first here, MAC first in SetFullscreenAsync and the anonymous handler members.
        /// Check each call.
        /// </summary>
        Monitor GetOne(string MonitorHandler, string MacAddress);
        Task<IEnumerable<MachineMonitorsRelation>> GetMonitorsByMachineAsync(IList<string> machineAddresses);
        /// <summary>
        /// int? allows a monitor with no assigned playlist.
        /// </summary>
        Task<int?> GetAssignedPlaylistIdAsync(string MonitorHandler, string MacAddress);
        /// <summary>
        /// Bounds arrive as strings, not numbers.
        /// </summary>
        Task<int> AddActualMonitors(string monitorUniqueKey, string boundX, string boundY);
        Task SetFullscreenAsync(string macAddress, string MonitorHandler, bool isFullscreen);
        Task<bool> IsAllowedAnonymousHandlerAsync(string macAddress, string MonitorHandler);
        Task SetAnonymousHandlerAsync(string macAddress, string MonitorHandler);
        Task RemoveAnonymousHandlerAsync(string macAddress, string MonitorHandler);
        Task<IEnumerable<Monitor>> GetByMachineAsync(string macAddress);
        IEnumerable<string> GetByMachineUser(string macAddress);
        Task<IEnumerable<Monitor>> GetByAssignedPlaylistAsync(int playlistId);
        Task<Monitor> GetOneAsync(string MonitorHandler, string MacAddress);
        /// <summary>
        /// IdPlaylist is nullable, so null is an accepted value.
        /// </summary>
        Task AssignPlaylistAsync(string MonitorHandler, string MacAddresss, int? IdPlaylist);
        Task DeleteAsync(string handler, string mac);
        /// <summary>
        /// Takes the owning machine along with the monitor.
        /// </summary>
        Task<int> RefreshAsync(Machine machine, Monitor entity);
        Task UpdateMonitorTitleAsync(string MonitorHandler, string MacAddresss, string Title);
        Task UpdateMonitorStartOptionsAsync(string MonitorHandler, string MacAddresss, StartOptions StartOptions);
        Task<bool> CheckIfUserAllowedToChangeScreen(string userId, string MonitorHandler, string MacAddress);
        /// <summary>
        /// includeOwner defaults to false here but to true in SelectUsersRelatedToMonitor, so
        /// omitting it gives different user sets.
        /// </summary>
        List<string> GetUsersRelatedToMachine(string mac, bool includeOwner = false);
        Task<List<string>> GetUsersRelatedToMachineAsync(string mac, bool includeOwner = false);
        IEnumerable<string> SelectUsersRelatedToMonitor(string macaddress, string MonitorHandler, bool includeOwner = true);
        Task<IEnumerable<string>> SelectUsersRelatedToMonitorAsync(string macaddress, string MonitorHandler, bool includeOwner = true);
        /// <summary>
        /// Both flags are required here, with no defaults.
        /// </summary>
        IEnumerable<string> SelectUsersRelatedToMonitorAndMachine(string macaddress, string MonitorHandler, bool includeOwner, bool includeMachineUsers);
        Task<IEnumerable<UserMonitorRelation>> SelectUsersMonitorAssignmentsByUserAsync(string uid);
        Task<IEnumerable<UserMonitorRelation>> SelectUsersMonitorAssignmentsMonitorAsync(string mac, string mh);
        Task AddUserMonitorRelationsAsync(List<UserMonitorRelation> relationsToAdd);
        Task RemoveUserMonitorRelationsAsync(List<UserMonitorRelation> relationsToRemove);
        Task AddUserMonitorRelationAsync(UserMonitorRelation relationToAdd);
        Task RemoveUserMonitorRelationAsync(UserMonitorRelation relationToRemove);
        Task<bool> CheckUserMonitorAccessAsync(string userId, string MacAddress, string MonitorHandler);
    }
}
