using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.Enumerations;

namespace Zenlelin.Infrastructure.Interfaces.Repositories
{
    public interface IMachineRepository
    {
        /// <summary>
        /// Machines are keyed by a physical address string throughout, not by a numeric id.
        /// </summary>
        Task DeleteRangeAsync(IList<string> physicalAddresses);
        /// <summary>
        /// Both flags default to true, so passing only a user id asks for owned and shared
        /// machines.
        /// </summary>
        Task<IEnumerable<Machine>> GetByUserAsync(string UserId, bool selectOwned = true, bool selectShared = true);
        Task<IEnumerable<Machine>> GetMachinesByLastUserAsync(string UserId, int companyId, bool selectOwned = true, bool selectShared = true);
        Task<IEnumerable<Machine>> GetByCompanyAsync(int id);
        Task<Machine> GetOneAsync(string physicalAddress);
        /// <summary>
        /// Several lookups have both synchronous and async forms; keep each pair behaving alike
        /// when one is changed.
        /// </summary>
        Machine GetOne(string physicalAddress);
        Task<int> RefreshAsync(Machine entity);
        Task UpdateRotationModeAsync(string physicalAddress, ScreenRotationMode rotationMode);
        Task DeleteAsync(string physicalAddress);
        Task UpdateUserAsync(string physicalAddress, string UserId);
        Task UpdateTitleAsync(string physicalAddress, string title);
        Task UpdateShowPrimaryAsync(string physicalAddress, bool showPrimary);
        Task<bool> CheckUserMachineAccessAsync(string userId, string PhysicalAddress);
        bool CheckUserMachineAccess(string userId, string PhysicalAddress);
        Task SetUserLocationAsync(string userId, string physicalAddress);
        Task DeleteUserLocationAsync(string userId);
        Task<IEnumerable<Machine>> GetUserLocationsAsync(string UserId);
        Task<IEnumerable<string>> SelectLastMachineUser(string physicalAddress);
        Task<string> GetLocationNameByPhysicalAddressAsync(string physicalAddress);
        Task<Machine> GetMachineShortModelByPhysicalAddressAsync(string physicalAddress);
        /// <summary>
        /// The physical address is the key, so changing it is its own operation rather than part of
        /// a general update.
        /// </summary>
        Task UpdatePhysicalAddressAsync(string oldPhysicalAddress, string newPhysicalAddress);
        /// <summary>
        /// Synchronous and void, so callers get nothing to await.
        /// </summary>
        void UpdateLastSeenDate(string physicalAddress, DateTime lastSeen);
        Task UpdateIpAddressAsync(string physicalAddress, string ipAddress);
        Task UpdateAgentVersionAsync(string physicalAddress, string agentVersion);
        /// <summary>
        /// categoryId is nullable, so null is an accepted value.
        /// </summary>
        Task UpdateCategoryAsync(string physicalAddress, int? categoryId);
        Task<bool> IsAndroidMachineAsync(string physicalAddress);
        /// <summary>
        /// includeOwner defaults to true here, unlike the monitor repository's
        /// GetUsersRelatedToMachine, which defaults to false.
        /// </summary>
        IEnumerable<string> SelectUsersRelatedToMachines(List<string> physicalAddresses, bool includeOwner = true);
        IEnumerable<string> SelectUsersRelatedToMachine(string physicalAddress, bool includeOwner = true);
        Task<IEnumerable<UserMachineRelation>> SelectUsersMachineAssignmentsByUserAsync(string uid);
        Task<IEnumerable<UserMachineRelation>> SelectUsersMachineAssignmentsMonitorAsync(string physicalAddress);
        Task AddUserMachineRelationsAsync(List<UserMachineRelation> relationsToAdd);
        Task AddUserMachineRelationAsync(UserMachineRelation relationToAdd);
        Task RemoveUserMachineRelationsAsync(List<UserMachineRelation> relationsToRemove);
        Task RemoveUserMachineRelationAsync(UserMachineRelation relationToRemove);
    }
}
