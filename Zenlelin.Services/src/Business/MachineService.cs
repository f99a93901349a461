/*
 * Machine operations for the current user, built on the unit-of-work repositories, a monitor
 * activity cache and a SignalR hub context. Reads return machines, schedules and monitors,
 * filtered by role and by recent activity. Writes first check that the current user may access the
 * machine, then change it through the repositories, and often push a change message through the
 * hub. Hub groups are named by user id, by machine physical address or by a monitor key, so the
 * same hub context reaches web users and desktop machines. Assigning a category also moves the
 * user's machine and monitor relations.
 */
using Zenlelin.Common.Domain.Models.RealTimeInteraction;
using Zenlelin.Domain.Core.Common.MonitorKey;
using Zenlelin.Domain.Core.Constants.Web;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.Enumerations;
using Zenlelin.Domain.Core.Exceptions;
using Zenlelin.Domain.Core.RealtimeInteraction.Notifications;
using Zenlelin.Domain.Core.RealtimeInteraction.ReceivedDataModels;
using Zenlelin.Domain.Core.ViewModels.LauncherViewModels;
using Zenlelin.Domain.Core.ViewModels.MachineViewModels;
using Zenlelin.Infrastructure.Interfaces;
using Zenlelin.Services.Interfaces;
using Microsoft.AspNet.SignalR;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Zenlelin.Services.Business
{
    public class MachineService : IMachineService
    {
        /// <summary>
        /// Identity of the caller; its UserId, CompanyId and UserName values are read at call time
        /// for access checks, queries and log text.
        /// </summary>
        private readonly ICurrentUserDataService _currentUserDataService;
        /// <summary>
        /// SignalR hub context; each Clients.Group(name).X(...) call runs the client method X on
        /// every connection joined to that group.
        /// </summary>
        private readonly IHubContext _gatewayHubContext;
        private readonly log4net.ILog _log;
        /// <summary>
        /// Supplies the activity filters that drop machines and monitors not seen recently.
        /// </summary>
        private readonly IMonitorCache _monitorCache;
        private readonly IDeviceCategoriesService _deviceCategoriesService;
        /// <summary>
        /// Holds the repositories; every database read and write in this class goes through it.
        /// </summary>
        private readonly IUnitOfWork _unitOfWork;

        public MachineService(IUnitOfWork unitOfWork,
                              log4net.ILog log,
                              IMonitorCache monitorCache,
                              ICurrentUserDataService currentUserDataService,
                              IHubContext gatewayHubContext,
                              IDeviceCategoriesService deviceCategoriesService)
        {
            _unitOfWork = unitOfWork;
            _log = log;
            _gatewayHubContext = gatewayHubContext;
            _monitorCache = monitorCache;
            _currentUserDataService = currentUserDataService;
            _deviceCategoriesService = deviceCategoriesService;
        }

        /// <summary>
        /// Returns the same role-based machine set as GetMachinesByUserAsync, with the monitor
        /// lists left unfiltered; the editor query passes false as its last flag, where that method
        /// passes true.
        /// </summary>
        public async Task<List<Machine>> GetActiveMachinesByOwnerAsync()
        {
            IEnumerable<Machine> machines;

            // Condition allows administrators to see all machines from their company, whereas editors see only their active machines
            machines = await _unitOfWork.UserRepository.CheckUserIsAdmin(_currentUserDataService.UserId.Value)
                                   ? await _unitOfWork.MachinesRepository.GetByCompanyAsync(_currentUserDataService.CompanyId.Value)
                                   : await _unitOfWork.MachinesRepository.GetByUserAsync(_currentUserDataService.UserId.Value, true, false);

            // The role query only picks candidates; only machines the cache reports as recently
            // active are returned.
            return _monitorCache.FilterActiveMachines(machines).ToList();
        }

        public async Task<IEnumerable<string>> GetLastMachineUserAsync(string physicalAddress)
        {
            return await _unitOfWork.MachinesRepository.SelectLastMachineUser(physicalAddress);
        }

        /// <summary>
        /// Unlike the other lookups, this one does not require an authenticated context: the
        /// company comes from the current user when available, otherwise from the given user id.
        /// </summary>
        public async Task<List<Machine>> GetActiveMachinesByUserAsync(string userid)
        {
            var companyId = 0;

            // If reading the current company id throws, the empty catch falls back to a repository
            // lookup, so a missing context does not fail the call.
            try { companyId = _currentUserDataService.CompanyId.Value; }
            catch { companyId = _unitOfWork.UserRepository.GetCompanyByUser(userid); }


            // Machines are matched by the given user as their last user within the resolved
            // company.
            return (await _unitOfWork.MachinesRepository.GetMachinesByLastUserAsync(userid, companyId, true, false)).ToList();
        }

        /// <summary>
        /// Admins get every machine in their company and other users get their own, and both levels
        /// are then trimmed by activity.
        /// </summary>
        public async Task<List<Machine>> GetMachinesByUserAsync()
        {
            var machines = await _unitOfWork.UserRepository.CheckUserIsAdmin(_currentUserDataService.UserId.Value)
                           ? (await _unitOfWork.MachinesRepository.GetByCompanyAsync(_currentUserDataService.CompanyId.Value)).ToList()
                           : (await _unitOfWork.MachinesRepository.GetByUserAsync(_currentUserDataService.UserId.Value, true, true))
                             .ToList();

            // filter time of activity since the last monitoring
            var activeMachines = _monitorCache.FilterActiveMachines(machines).ToList();
            // filter time of activity since the last monitoring of each monitor in each machine
            activeMachines.ForEach(machine => machine.Monitors = _monitorCache.FilterActiveMonitors(machine.Monitors).ToList());

            return activeMachines;
        }

        /// <summary>
        /// Sends the error report to each user related to the machine; every user has a hub group
        /// named by their id.
        /// </summary>
        public async Task NotifyWebAboutMachineErrorOnDesktopAsync(string physicalAddress, ErrorReport errReport)
        {
            var usersToNotifyAboutError = await _unitOfWork.MonitorsRepository.GetUsersRelatedToMachineAsync(physicalAddress, true);

            foreach (var user in usersToNotifyAboutError)
            {
                await _gatewayHubContext.Clients.Group(user).ErrorOnDesktopOccured(errReport);
            }
        }

        /// <summary>
        /// Only viewers subscribed to this single monitor are told; its group name is built from
        /// the address and handler by MonitorKey.
        /// </summary>
        public async Task NotifyWebAboutMonitorErrorOnDesktopAsync(string physicalAddress, string monitorHandler, ErrorReport errReport)
        {
            var monitorKey = MonitorKey.CreateFormattedString(physicalAddress, monitorHandler);
            await _gatewayHubContext.Clients.Group(monitorKey).ErrorOnDesktopOccured(errReport);
        }

        /// <summary>
        /// Sends to one connection id, not a group, so only the requesting client receives the
        /// fetched launcher data.
        /// </summary>
        public async Task NotifyWebLocalDataFetchedAsync(string id, List<LocalLauncherViewModel> data)
        {
            await _gatewayHubContext.Clients.Client(id).LocalDataFetched(data);
        }

        /// <summary>
        /// Builds the package a machine needs to synchronise: its schedules and its monitor
        /// profiles, stamped with the server's local time.
        /// </summary>
        public async Task<MachineSynchPackage> GetSynchDataAsync(string physicalAddress)
        {
            // The address is checked before the access query, so an empty or blank address fails
            // with ArgumentException, not an access error.
            if (String.IsNullOrWhiteSpace(physicalAddress))
            {
                throw new ArgumentException(ExceptionMessagesWebConstants.NotSpecifiedPhysicalAddress);
            }

            // Repositories are read only after this check passes; without access,
            // AccessRestrictedException is thrown and nothing is loaded.
            if (!await _unitOfWork.MachinesRepository.CheckUserMachineAccessAsync(_currentUserDataService.UserId.Value, physicalAddress))
            {
                throw new AccessRestrictedException(ExceptionMessagesWebConstants.NoPermissionAccessThisMachine);
            }

            var package = new MachineSynchPackage
            {
                MachinePhysicalAddress = physicalAddress,
                LastUpdated = DateTime.Now
            };

            IEnumerable<Schedule> schedules = await _unitOfWork.SchedulesRepository.SelectByMachineAsync(physicalAddress, false);
            package.ActiveSchedules = schedules.ToList();

            var monitors = await _unitOfWork.MonitorsRepository.GetByMachineAsync(physicalAddress);
            package.MonitorProfiles = monitors.ToList();

            return package;
        }

        /// <summary>
        /// Renames a machine and pushes the updated machine profile to every user related to it.
        /// </summary>
        public async Task UpdateMachineTitleAsync(MachineTitleReportViewModel model)
        {
            // The model is null-guarded only in the log text; the access check below dereferences
            // model directly.
            _log.Info("UpdateMachineTitleAsync - updating machine " + model?.MachinePhysicalAddress + " title to " +
                      model?.NewTitle + " by user " + _currentUserDataService.UserName.Value);

            if (!await _unitOfWork.MachinesRepository.CheckUserMachineAccessAsync(_currentUserDataService.UserId.Value, model.MachinePhysicalAddress))
            {
                throw new AccessRestrictedException(ExceptionMessagesWebConstants.NoPermissionAccessThisMachine);
            }

            await _unitOfWork.MachinesRepository.UpdateTitleAsync(model.MachinePhysicalAddress, model.NewTitle);

            // The machine is reloaded after the update, so the profile sent to clients carries the
            // new title.
            var machine = await _unitOfWork.MachinesRepository.GetOneAsync(model.MachinePhysicalAddress);

            // The interval from the request is copied onto the loaded machine object that is sent
            // out below.
            machine.SnapshotInterval = model.SnapshotInterval;

            var userNames = await _unitOfWork.MonitorsRepository.GetUsersRelatedToMachineAsync(model.MachinePhysicalAddress, true);
            foreach (var userName in userNames)
            {
                _gatewayHubContext.Clients.Group(userName).MachineProfileUpdated(machine);
            }
        }

        /// <summary>
        /// Updates several machines in one call; addresses the user cannot access are skipped
        /// silently, with no exception.
        /// </summary>
        public async Task UpdateMachineShowPrimaryFlagAsync(MachineShowPrimaryFlagViewModel model)
        {
            foreach (var physicalAddress in model.MachinePhysicalAddresses)
            {
                if (await _unitOfWork.MachinesRepository.CheckUserMachineAccessAsync(_currentUserDataService.UserId.Value, physicalAddress))
                {
                    await _unitOfWork.MachinesRepository.UpdateShowPrimaryAsync(physicalAddress, model.ShowPrimary);
                }
            }
        }

        /// <summary>
        /// Assigns each listed machine in turn; an exception from one machine stops the loop, and
        /// machines earlier in the list stay assigned.
        /// </summary>
        public async Task AssignDevicesToCategoryAsync(AssignDeviceToCategoryViewModel assignDeviceToCategoryModel)
        {
            foreach (var machineAddress in assignDeviceToCategoryModel.MachineAddresses)
            {
                _log.Info($"AssignDevicesToCategoryAsync - assigning machine {machineAddress} " +
                          $"to category {assignDeviceToCategoryModel.CategoryId} by user {_currentUserDataService.UserName.Value}");

                await AssignDeviceToCategoryAsync(machineAddress, assignDeviceToCategoryModel.CategoryId);

                _log.Info($"AssignDevicesToCategoryAsync - assigned machine {machineAddress} " +
                          $"to category {assignDeviceToCategoryModel.CategoryId} by user {_currentUserDataService.UserName.Value}");
            }
        }

        /// <summary>
        /// Moves a machine into a category, or out of any category when categoryId is null, and
        /// brings user access in line with the category.
        /// </summary>
        public async Task AssignDeviceToCategoryAsync(string machineAddress, int? categoryId)
        {
            // A category the user cannot use throws, whereas an inaccessible machine below just
            // returns; so the category is checked first.
            await ValidateCurrentUserAccessToCategoryAsync(categoryId);

            if (!await _unitOfWork.MachinesRepository.CheckUserMachineAccessAsync(_currentUserDataService.UserId.Value, machineAddress))
            {
                return;
            }

            await _unitOfWork.MachinesRepository.UpdateCategoryAsync(machineAddress, categoryId);

            // The machine's own group is told its new category.
            await _gatewayHubContext.Clients.Group(machineAddress).CategoryChanged(categoryId);

            // Related users are fetched before any relation changes; they are the recipients of
            // the profile update at the end.
            var usersRelatedToMachine = _unitOfWork.MachinesRepository.SelectUsersRelatedToMachine(machineAddress, true);
            var machine = await _unitOfWork.MachinesRepository.GetOneAsync(machineAddress);

            // Relations are changed only when a category is given; clearing the category changes
            // no relations and only notifies.
            if (categoryId != null)
            {
                var usersRelatedToDeviceCategory = await
                    _unitOfWork.DeviceCategoryRepository.SelectUsersRelatedToDeviceCategorySharingConsideredAsync(categoryId);

                // Users related to the machine but not to the category will lose access. Example:
                // machine users {u1, u2, adm}, category users {u2}, admins {adm} give {u1, adm}.
                var differentUsers = usersRelatedToMachine?.Except(usersRelatedToDeviceCategory);
                var monitorHandlers = (await _unitOfWork.MonitorsRepository.GetByMachineAsync(machineAddress)).Select(m => m.MonitorHandler);

                if (differentUsers != null && differentUsers.Any())
                {
                    var admins = await _unitOfWork.UserRepository.GetUsersByRoleAsync(Convert.ToInt32(UserRole.Administrator),
                                                                                      _currentUserDataService.CompanyId.Value,
                                                                                      true);

                    // If the machine's owner is losing access, ownership goes to the first active
                    // company admin, and the machine's group is told to refresh its token.
                    if (differentUsers.Contains(machine.UserId))
                    {
                        var newUserId = admins.FirstOrDefault();
                        await _unitOfWork.MachinesRepository.UpdateUserAsync(machineAddress, newUserId);

                        _gatewayHubContext.Clients.Group(machineAddress).UpdateToken();
                    }

                    // Admins keep their relations, so in the example only u1 has its machine and
                    // monitor relations removed.
                    differentUsers = differentUsers.Except(admins);
                    await ManageUserMachineMonitorsRelations(differentUsers, machineAddress, monitorHandlers, false);
                }

                // Every user related to the category, counting sharing, gets the machine and all
                // its monitors; in the example that is u2.
                await ManageUserMachineMonitorsRelations(usersRelatedToDeviceCategory, machineAddress, monitorHandlers, true);
            }

            foreach (var user in usersRelatedToMachine)
            {
                await _gatewayHubContext.Clients.Group(user).MachineProfileUpdated(machine);
            }
        }

        /// <summary>
        /// A user has at most one location: the old one is always deleted first, so a null
        /// PhysicalAddress just clears it.
        /// </summary>
        public async Task SetUserLocationAsync(UpdateUserLocationViewModel model)
        {
            await _unitOfWork.MachinesRepository.DeleteUserLocationAsync(model.UserId);

            if (model.PhysicalAddress != null)
            {
                await _unitOfWork.MachinesRepository.SetUserLocationAsync(model.UserId, model.PhysicalAddress);
            }
        }

        public async Task<List<Machine>> GetUserLocationAsync(string userId)
        {
            return (await _unitOfWork.MachinesRepository.GetUserLocationsAsync(userId)).ToList();
        }

        public async Task<string> GetLocationNameByPhysicalAddressAsync(string physicalAddress)
        {
            return await _unitOfWork.MachinesRepository.GetLocationNameByPhysicalAddressAsync(physicalAddress);
        }

        /// <summary>
        /// Sends the message to the group named by the notification's user id.
        /// </summary>
        public async Task NotifyWebUserWithInfoAsync(Notification notification)
        {
            await _gatewayHubContext.Clients.Group(notification.UserId).InfoNotification(notification.Message);
        }

        /// <summary>
        /// Tells the machine with this address to stop showing content.
        /// </summary>
        public async Task StopAllPlaylists(string physicalAddress)
        {
            await _gatewayHubContext.Clients.Group(physicalAddress).StopAllContent();
        }

        /// <summary>
        /// Changes the address that identifies the machine; access is checked against the old
        /// address.
        /// </summary>
        public async Task UpdatePhysicalAddressAsync(string oldPhysicalAddress, string newPhysicalAddress)
        {
            _log.Info("UpdatePhysicalAddressAsync - updating machine " + oldPhysicalAddress + "location to " + newPhysicalAddress +
                      " by user " + _currentUserDataService.UserName.Value);

            if (!await _unitOfWork.MachinesRepository.CheckUserMachineAccessAsync(_currentUserDataService.UserId.Value, oldPhysicalAddress))
            {
                throw new AccessRestrictedException(ExceptionMessagesWebConstants.NoPermissionAccessThisMachine);
            }

            await _unitOfWork.MachinesRepository.UpdatePhysicalAddressAsync(oldPhysicalAddress, newPhysicalAddress);
        }

        /// <summary>
        /// Records a machine's reported IP address after the same access check as the other
        /// updates.
        /// </summary>
        public async Task UpdateIpAddressAsync(string physicalAddress, string ipAddress)
        {
            _log.Info("UpdateIpAddressAsync - updating machine " + physicalAddress + " IP to " + ipAddress);

            if (!await _unitOfWork.MachinesRepository.CheckUserMachineAccessAsync(_currentUserDataService.UserId.Value, physicalAddress))
            {
                throw new AccessRestrictedException(ExceptionMessagesWebConstants.NoPermissionAccessThisMachine);
            }

            await _unitOfWork.MachinesRepository.UpdateIpAddressAsync(physicalAddress, ipAddress);

            _log.Info("UpdatedIpAddressAsync - updated machine " + physicalAddress + " IP to " + ipAddress);
        }

        /// <summary>
        /// Records the agent version a machine reports, checked against the current user's access
        /// like other updates.
        /// </summary>
        public async Task UpdateAgentVersionAsync(string physicalAddress, string agentVersion)
        {
            _log.Info("UpdateAgentVersionAsync - updating " + physicalAddress + " agent version to " + agentVersion);

            if (!await _unitOfWork.MachinesRepository.CheckUserMachineAccessAsync(_currentUserDataService.UserId.Value, physicalAddress))
            {
                throw new AccessRestrictedException(ExceptionMessagesWebConstants.NoPermissionAccessThisMachine);
            }

            await _unitOfWork.MachinesRepository.UpdateAgentVersionAsync(physicalAddress, agentVersion);

            _log.Info("UpdateAgentVersionAsync - updated " + physicalAddress + " agent version to " + agentVersion);
        }

        /// <summary>
        /// Sends the flag to each named group; group names may be machines or users, the method
        /// does not restrict them.
        /// </summary>
        public async Task ShowImageInSnapshotAsync(List<string> groupNames, bool isToShowImage)
        {
            _log.Info($"ShowImageInSnapshot - {isToShowImage}");

            foreach (var groupName in groupNames)
            {
                _gatewayHubContext.Clients.Group(groupName).ShowImageInSnapshot(isToShowImage);
            }
        }

        /// <summary>
        /// Starts a round trip: the machine is asked for its window previews and told the
        /// requesting user id, and the answer arrives through SendActiveWindows.
        /// </summary>
        public async Task GetActiveWindowsAsync(string physicalAddress)
        {
            _log.Info("GetActiveWindowsAsync - " + physicalAddress);

            var userId = _currentUserDataService.UserId.Value;
            if (!await _unitOfWork.MachinesRepository.CheckUserMachineAccessAsync(userId, physicalAddress))
            {
                throw new AccessRestrictedException(ExceptionMessagesWebConstants.NoPermissionAccessThisMachine);
            }

            await _gatewayHubContext.Clients.Group(physicalAddress).GetWindowsPreviewInfoAsync(userId);
        }

        /// <summary>
        /// Routes the reply to the group named by the model's UserId, the same kind of id that
        /// GetActiveWindowsAsync passes to the machine; no access check is made here.
        /// </summary>
        public void SendActiveWindows(MachineWindowsInfoViewModel machineWindowsInfo)
        {
            _log.Info($"SendActiveWindowsAsync to user with Id: {machineWindowsInfo.UserId}");

            _gatewayHubContext.Clients.Group(machineWindowsInfo.UserId).WindowsPreviewInfo(machineWindowsInfo.WindowsPreviewInfo);
        }

        /// <summary>
        /// Adds or removes, per user, the machine relation and one relation per monitor handler.
        /// Example: 2 users and 3 monitors make 2 machine relation calls and 6 monitor relation
        /// calls.
        /// </summary>
        private async Task ManageUserMachineMonitorsRelations(IEnumerable<string> usersToChangeMachineRelation,
                                                              string machineAddress,
                                                              IEnumerable<string> monitorHandlers,
                                                              bool isAddRelation)
        {
            foreach (var userToChangeMachineRelation in usersToChangeMachineRelation)
            {
                var userMachineRelation = new UserMachineRelation
                {
                    MachinePhysicalAddress = machineAddress,
                    UserId = userToChangeMachineRelation
                };

                if (isAddRelation)
                {
                    await _unitOfWork.MachinesRepository.AddUserMachineRelationAsync(userMachineRelation);
                }
                else
                {
                    await _unitOfWork.MachinesRepository.RemoveUserMachineRelationAsync(userMachineRelation);
                }

                // Monitor relations follow the machine relation so a user's access to monitors
                // matches the machine change.
                foreach (var monitorHandler in monitorHandlers)
                {
                    var userMonitorRelation = new UserMonitorRelation
                    {
                        MachinePhysicalAddress = machineAddress,
                        MonitorHandler = monitorHandler,
                        UserId = userToChangeMachineRelation
                    };

                    if (isAddRelation)
                    {
                        await _unitOfWork.MonitorsRepository.AddUserMonitorRelationAsync(userMonitorRelation);
                    }
                    else
                    {
                        await _unitOfWork.MonitorsRepository.RemoveUserMonitorRelationAsync(userMonitorRelation);
                    }
                }
            }
        }

        /// <summary>
        /// A null category needs no check; any other id must be accessible to the current user or
        /// AccessRestrictedException is thrown.
        /// </summary>
        private async Task ValidateCurrentUserAccessToCategoryAsync(int? categoryId)
        {
            if (categoryId != null)
            {
                var userId = _currentUserDataService.UserId.Value;

                if (!await _unitOfWork.DeviceCategoryRepository.CheckUserDeviceCategoryAccessAsync(userId, categoryId.Value))
                {
                    throw new AccessRestrictedException(ExceptionMessagesWebConstants.NoAccessToPlaylist);
                }
            }
        }
    }
}
