/*
 * Serves monitor tags to the signed-in user: it reads tags through the unit of work's repository,
 * maps entities to view models with AutoMapper, fills in assigned monitor keys and shared users,
 * and derives whether a tag is shared with everyone. Guarded operations log first, then run the
 * existence check and the permission check together with Task.WhenAll before touching the
 * repository. Create and update then reapply the sharing flags and reload the tag through the
 * guarded read path. Assign and unassign finish by pushing a fresh tag list to each related user's
 * SignalR group. The caller's id, name and company all come from ICurrentUserDataService.
 */
using AutoMapper;
using Zenlelin.Domain.Core.Common.MonitorKey;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.ViewModels.MonitorTagViewModels;
using Zenlelin.Infrastructure.Interfaces;
using Zenlelin.Services.Interfaces;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.SignalR;
using log4net;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zenlelin.Domain.Core.Exceptions;
using Zenlelin.Domain.Core.ViewModels.AccountViewModels.UserModels;


namespace Zenlelin.Services.Business
{
    public class MonitorTagService : IMonitorTagService
    {
        /// <summary>
        /// Source of the caller's id, user name and company id, read by the permission check, the
        /// log lines and the user filters.
        /// </summary>
        private readonly ICurrentUserDataService _currentUserDataService;
        private readonly IUnitOfWork _unitOfWork;
        private readonly IMapper _mapper;
        private readonly ILog _log;
        /// <summary>
        /// Used only to send MonitorTagsUpdated to SignalR groups whose names are user ids.
        /// </summary>
        private readonly IHubContext _gatewayHubContext;
        /// <summary>
        /// Its Users query supplies the company user list and the user count behind
        /// IsSharedWithAllUsers.
        /// </summary>
        private readonly UserManager<ApplicationUser> _userManager;

        public MonitorTagService(ICurrentUserDataService currentUserDataService, IUnitOfWork unitOfWork, IMapper mapper,
            ILog log, IHubContext gatewayHubContext, UserManager<ApplicationUser> userManager)
        {
            _currentUserDataService = currentUserDataService;
            _unitOfWork = unitOfWork;
            _mapper = mapper;
            _log = log;
            _gatewayHubContext = gatewayHubContext;
            _userManager = userManager;
        }

        /// <summary>
        /// A null userId means the current user; the notifier passes explicit ids to build another
        /// user's list.
        /// </summary>
        public async Task<IEnumerable<MonitorTagViewModel>> GetAllMonitorTagsByUserAsync(string userId = null)
        {
            if (userId == null)
            {
                userId = _currentUserDataService.UserId.Value;
            }

            var monitorTagsForUserId = await _unitOfWork.MonitorTagRepository.GetAllMonitorTagsByUserIdAsync(userId);

            // generate model
            var monitorTagViewModels = _mapper.Map<IEnumerable<MonitorTagViewModel>>(monitorTagsForUserId).ToArray();
            // Every tag is enriched in parallel, and for each tag the three lookups also run
            // concurrently; the materialised array keeps the same instances alive so the later
            // projection sees what these tasks wrote, and a failure in any lookup faults the whole
            // call.
            await
                Task.WhenAll(
                    monitorTagViewModels.Select(
                        monitorTagViewModel =>
                            Task.WhenAll(
                                AddMonitorKeysToMonitorTagViewModelAsync(monitorTagViewModel),
                                AddSharedUserInfosToMonitorTagViewModelAsync(monitorTagViewModel),
                                AddAssignedMonitorHandlersToMonitorTagViewModelAsync(monitorTagViewModel))).ToArray());

            // Must follow enrichment because the comparison reads SharedUsers, which is filled
            // only for shared tags; e.g. a tag shared with 4 users when 4 users other than its
            // creator exist comes back with IsSharedWithAllUsers true.
            return
                monitorTagViewModels.Select(
                        monitorTagViewModel => CalculateIsMonitorTagSharedWithAllUsers(monitorTagViewModel)).ToArray();
        }

        /// <summary>
        /// Both guards run at once, so a missing tag or a refused user throws before the read; the
        /// result is null only if the entity is gone by the time it is read.
        /// </summary>
        public async Task<MonitorTagViewModel> GetMonitorTagByIdAsync(int monitorTagId)
        {
            await
                Task.WhenAll(
                    ThrowIfMonitorTagDoesNotExistAsync(monitorTagId),
                    ThrowIfCurrentUserDoesNotHavePermissionToMonitorTagAsync(monitorTagId, "get"));

            var monitorTagEntity = await _unitOfWork.MonitorTagRepository.GetMonitorTagByIdAsync(monitorTagId);
            return await FillInMonitorTagModel(monitorTagEntity);
        }

        /// <summary>
        /// Performs no existence or permission checks; each tag is filled concurrently, and the
        /// lock is needed because List&lt;T&gt; is not thread-safe when continuations add from
        /// different threads. Result order follows completion order, not repository order.
        /// </summary>
        public async Task<IEnumerable<MonitorTagViewModel>> GetMonitorTagsByMonitorKeyAsync(MonitorKey monitorKey)
        {
            var monitorTagEntities = await _unitOfWork.MonitorTagRepository.GetMonitorTagsByMonitorKeyAsync(monitorKey);
            var result = new List<MonitorTagViewModel>();
            await Task.WhenAll(monitorTagEntities.Select(
                async monitorTag =>
                {
                    var monitorTagViewModel = await FillInMonitorTagModel(monitorTag);
                    lock (result)
                    {
                        result.Add(monitorTagViewModel);
                    }
                }));

            return result;
        }

        /// <summary>
        /// The creator id is always taken from the current user, whatever the mapped model carries.
        /// After the insert returns the new id, sharing is applied and the tag is reloaded through
        /// GetMonitorTagByIdAsync, so the returned model includes shared users, keys and the
        /// derived all-users flag.
        /// </summary>
        public async Task<MonitorTagViewModel> CreateMonitorTagAsync(
            CreateMonitorTagViewModel createMonitorTagViewModel)
        {
            _log.Info($"{nameof(CreateMonitorTagAsync)} - creating monitor tag " +
                      createMonitorTagViewModel?.Title +
                      " by user " +
                      _currentUserDataService.UserName.Value);

            var monitorTagToCreate = _mapper.Map<MonitorTag>(createMonitorTagViewModel);
            var monitorTagCreatorUserId = _currentUserDataService.UserId.Value;
            monitorTagToCreate.CreatorUserId = monitorTagCreatorUserId;
            var createdMonitorTagId = await _unitOfWork.MonitorTagRepository.CreateMonitorTagAsync(monitorTagToCreate);

            await ShareMonitorTag(createdMonitorTagId,
                createMonitorTagViewModel.IsShared,
                createMonitorTagViewModel.IsSharedWithAllUsers,
                createMonitorTagViewModel.UsersWhoHaveAccessIds);

            var createMonitorTag = await GetMonitorTagByIdAsync(createdMonitorTagId);

            _log.Info($"{nameof(CreateMonitorTagAsync)} - created monitor tag " +
                      createMonitorTagViewModel?.Title +
                      " by user " +
                      _currentUserDataService.UserName.Value);

            return createMonitorTag;
        }

        /// <summary>
        /// Guards run before mapping, so nothing is written for a missing tag or a refused user.
        /// Sharing is reapplied from the model's flags on every update, so the access list sent
        /// replaces the stored one.
        /// </summary>
        public async Task<MonitorTagViewModel> UpdateMonitorTagAsync(
            UpdateMonitorTagViewModel updateMonitorTagViewModel)
        {
            _log.Info($"{nameof(UpdateMonitorTagAsync)} - updating monitor tag " +
                      updateMonitorTagViewModel?.Title +
                      " by user " +
                      _currentUserDataService.UserName.Value);

            await
                Task.WhenAll(
                    ThrowIfCurrentUserDoesNotHavePermissionToMonitorTagAsync(updateMonitorTagViewModel.Id, "update"),
                    ThrowIfMonitorTagDoesNotExistAsync(updateMonitorTagViewModel.Id));

            var monitorTagToUpdate = _mapper.Map<MonitorTag>(updateMonitorTagViewModel);

            await _unitOfWork.MonitorTagRepository.UpdateMonitorTagAsync(monitorTagToUpdate);
            await
                ShareMonitorTag(updateMonitorTagViewModel.Id, updateMonitorTagViewModel.IsShared,
                    updateMonitorTagViewModel.IsSharedWithAllUsers,
                    updateMonitorTagViewModel.UsersWhoHaveAccessIds);
            var updatedMonitorTag = await GetMonitorTagByIdAsync(updateMonitorTagViewModel.Id);

            _log.Info($"{nameof(UpdateMonitorTagAsync)} - updated monitor tag " +
                      updateMonitorTagViewModel?.Title +
                      " by user " +
                      _currentUserDataService.UserName.Value);

            return updatedMonitorTag;
        }

        /// <summary>
        /// Deletion is preceded by the same concurrent guards; no users are notified here.
        /// </summary>
        public async Task DeleteMonitorTagAsync(int monitorTagId)
        {
            _log.Info($"{nameof(DeleteMonitorTagAsync)} - deleting monitor tag {monitorTagId} " +
                      "by user " +
                      _currentUserDataService.UserName.Value);

            await
                Task.WhenAll(
                    ThrowIfCurrentUserDoesNotHavePermissionToMonitorTagAsync(monitorTagId, "delete"),
                    ThrowIfMonitorTagDoesNotExistAsync(monitorTagId));

            await _unitOfWork.MonitorTagRepository.DeleteMonitorTagAsync(monitorTagId);

            _log.Info($"{nameof(DeleteMonitorTagAsync)} - deleted monitor tag {monitorTagId} " +
                      "by user " +
                      _currentUserDataService.UserName.Value);
        }

        /// <summary>
        /// Either guard failing stops the call before the assignment or any notification.
        /// </summary>
        public async Task AssignMonitorTagToMonitorAsync(AssignMonitorTagViewModel assignMonitorTagViewModel)
        {
            _log.Info($"{nameof(AssignMonitorTagToMonitorAsync)} - assigning monitor tag {assignMonitorTagViewModel?.MonitorTagId} " +
                      "by user " +
                      _currentUserDataService.UserName.Value);


            var monitorTagId = assignMonitorTagViewModel.MonitorTagId;
            var monitorKeys = assignMonitorTagViewModel.MonitorKeys;
            await
                Task.WhenAll(
                    ThrowIfMonitorTagDoesNotExistAsync(monitorTagId),
                    ThrowIfCurrentUserDoesNotHavePermissionToMonitorTagAsync(monitorTagId, "assign"));

            await _unitOfWork.MonitorTagRepository.AssignMonitorTagToMonitorsAsync(monitorTagId, monitorKeys);

            // The repository decides which users are related to the tag; each of them is sent a
            // refreshed tag list in turn.
            var usersRelatedToMonitorTagSharingConsideredAsync = await _unitOfWork.MonitorTagRepository.SelectUsersRelatedToMonitorTagSharingConsideredAsync(monitorTagId);
            await _notifyRelatedWebUsersMonitorTagsChangedAsync(usersRelatedToMonitorTagSharingConsideredAsync?.ToArray());

            _log.Info($"{nameof(AssignMonitorTagToMonitorAsync)} - assigned monitor tag {assignMonitorTagViewModel?.MonitorTagId} " +
                      "by user " +
                      _currentUserDataService.UserName.Value);
        }

        /// <summary>
        /// Mirrors the assign path with the repository's unassign call, including the guard order
        /// and the notification of related users.
        /// </summary>
        public async Task UnAssignMonitorTagFromMonitorAsync(AssignMonitorTagViewModel assignMonitorTagViewModel)
        {
            _log.Info($"{nameof(UnAssignMonitorTagFromMonitorAsync)} - unassigning monitor tag " +
                      $"{assignMonitorTagViewModel?.MonitorTagId} by user {_currentUserDataService.UserName.Value}");

            var monitorTagId = assignMonitorTagViewModel.MonitorTagId;
            var monitorKeys = assignMonitorTagViewModel.MonitorKeys;
            await
                Task.WhenAll(
                    ThrowIfMonitorTagDoesNotExistAsync(monitorTagId),
                    ThrowIfCurrentUserDoesNotHavePermissionToMonitorTagAsync(monitorTagId, "unassign"));

            await _unitOfWork.MonitorTagRepository.UnAssignMonitorTagFromMonitorsAsync(monitorTagId, monitorKeys);

            var usersRelatedToMonitorTagSharingConsideredAsync =
                await
                _unitOfWork.MonitorTagRepository.SelectUsersRelatedToMonitorTagSharingConsideredAsync(monitorTagId);
            await _notifyRelatedWebUsersMonitorTagsChangedAsync(usersRelatedToMonitorTagSharingConsideredAsync?.ToArray());

            _log.Info($"{nameof(UnAssignMonitorTagFromMonitorAsync)} - unassigned monitor tag " +
                      $"{assignMonitorTagViewModel?.MonitorTagId} by user {_currentUserDataService.UserName.Value}");
        }

        /// <summary>
        /// Users are limited to the caller's company and to active accounts. Owned and shared tags
        /// are fetched once for all user ids, then each user costs one more query for their share
        /// relations.
        /// </summary>
        public async Task<IEnumerable<MonitorTagsByUserViewModel>> GetAllMonitorTagsGroupedByUsersAsync()
        {
            var companyUsers =
                _userManager.Users.AsQueryable()
                    .Where(user => user.CompanyId == _currentUserDataService.CompanyId.Value && user.IsActive);

            var result = new List<MonitorTagsByUserViewModel>();
            var userIds = companyUsers.Select(u => u.Id).ToList();
            var allOwnedMonitorTags =
                    await
                        _unitOfWork.MonitorTagRepository.GetMonitorTagsOwnedByUsersAsync(
                            userIds);
            var allSharedMonitorTags =
                await
                    _unitOfWork.MonitorTagRepository.GetMonitorTagsSharedWithUsersAsync(
                        userIds);

            // Enumerating the IQueryable again runs the user query a second time. The Where
            // filters below stay deferred and are evaluated when the caller enumerates them, each
            // capturing this iteration's user and id list.
            foreach (var user in companyUsers)
            {
                var sharedMonitorTagIds = (await _unitOfWork.MonitorTagRepository.SelectUserMonitorTagsRelationsByUserAsync(user.Id))
                    .Select(relation => relation.MonitorTagId).ToList();
                var monitorTagsByUserViewModel = new MonitorTagsByUserViewModel
                {
                    User = _mapper.Map<GeneralUserInfoViewModel>(user),
                    OwnedMonitorTags = allOwnedMonitorTags.Where(x => x.CreatorUserId == user.Id),
                    SharedMonitorTags = allSharedMonitorTags.Where(x => sharedMonitorTagIds.Contains(x.Id))
                };

                result.Add(monitorTagsByUserViewModel);
            }

            return result;
        }

        /// <summary>
        /// Returns a one-element list in the same shape as the company-wide grouping, but only for
        /// the current user found active.
        /// </summary>
        public async Task<IEnumerable<MonitorTagsByUserViewModel>> GetAllMonitorTagsGroupedByUserAsync()
        {
            var currentUser =
                _userManager.Users.AsQueryable()
                    .FirstOrDefault(user => user.Id == _currentUserDataService.UserId.Value && user.IsActive);

            var userModel = _mapper.Map<GeneralUserInfoViewModel>(currentUser);
            var ownedMonitorTags =
                await
                    _unitOfWork.MonitorTagRepository.GetAllOwnedMonitorTagsByUserIdAsync(
                        currentUser.Id);
            var sharedMonitorTags =
                await
                    _unitOfWork.MonitorTagRepository.GetAllSharedMonitorTagsByUserIdAsync(
                        currentUser.Id);

            var result = new List<MonitorTagsByUserViewModel>();
            var monitorTagsByUserViewModel = new MonitorTagsByUserViewModel
            {
                User = userModel,
                OwnedMonitorTags = ownedMonitorTags,
                SharedMonitorTags = sharedMonitorTags
            };

            result.Add(monitorTagsByUserViewModel);

            return result;
        }

        /// <summary>
        /// Both the target uid and the current user receive the push, since both ids go into the
        /// params array; a uid equal to the current user is notified twice.
        /// </summary>
        public async Task RequestWebUserToRefreshMonitorTagsAsync(string uid)
        {
            var currentUserId = _currentUserDataService.UserId.Value;
            await _notifyRelatedWebUsersMonitorTagsChangedAsync(uid, currentUserId);

            _log.Info($"{nameof(RequestWebUserToRefreshMonitorTagsAsync)} - " +
                      $"requested user {uid} to refresh monitor tags");
        }

        #region Helpers

        /// <summary>
        /// Replaces AssignedMonitorKeys with the repository's keys for the tag's id.
        /// </summary>
        private async Task AddMonitorKeysToMonitorTagViewModelAsync(MonitorTagViewModel monitorTagViewModel)
        {
            ThrowIfNull(monitorTagViewModel);

            monitorTagViewModel.AssignedMonitorKeys =
                await
                    _unitOfWork.MonitorTagRepository.GetAssignedMonitorKeysByMonitorTagIdAsync(
                        monitorTagViewModel.Id);
        }

        /// <summary>
        /// For an unshared tag SharedUsers keeps whatever the mapper produced.
        /// </summary>
        private async Task AddSharedUserInfosToMonitorTagViewModelAsync(MonitorTagViewModel monitorTagViewModel)
        {
            ThrowIfNull(monitorTagViewModel);

            if (monitorTagViewModel.IsShared)
            {
                monitorTagViewModel.SharedUsers =
                    await
                        _unitOfWork.MonitorTagRepository.GetSharedUserInfosByMonitorTagIdAsync(
                            monitorTagViewModel.Id);
            }
        }

        /// <summary>
        /// Assigns AssignedMonitorKeys from the same repository query as
        /// AddMonitorKeysToMonitorTagViewModelAsync.
        /// </summary>
        private async Task AddAssignedMonitorHandlersToMonitorTagViewModelAsync(MonitorTagViewModel monitorTagViewModel)
        {
            ThrowIfNull(monitorTagViewModel);

            monitorTagViewModel.AssignedMonitorKeys =
                await
                    _unitOfWork.MonitorTagRepository.GetAssignedMonitorKeysByMonitorTagIdAsync(
                        monitorTagViewModel.Id);
        }
        /// <summary>
        /// Counts every user known to the user manager other than the creator; e.g. 6 users
        /// including the creator gives 5, so the flag is true only when exactly 5 shared users are
        /// listed.
        /// </summary>
        private MonitorTagViewModel CalculateIsMonitorTagSharedWithAllUsers(MonitorTagViewModel monitorTagViewModel)
        {
            var totalUsersInCompanyExceptCreator =
                _userManager.Users.Count(user => user.Id != monitorTagViewModel.CreatorUserId);
            monitorTagViewModel.IsSharedWithAllUsers = monitorTagViewModel.SharedUsers.Count() ==
                                                       totalUsersInCompanyExceptCreator;
            return monitorTagViewModel;
        }

        /// <summary>
        /// Three outcomes: not shared clears all shares; shared with all users calls the bulk
        /// share; otherwise existing shares are cleared first so the given ids become the whole
        /// list. E.g. stored users A and B with ids [B, C] leaves B and C.
        /// </summary>
        private async Task ShareMonitorTag(int monitorTagId, bool isShared, bool isSharedWithAllUsers,
            IEnumerable<string> usersWhoHaveAccessIds)
        {
            if (isShared)
            {
                if (isSharedWithAllUsers)
                {
                    await _unitOfWork.MonitorTagRepository.ShareMonitorTagWithAllUsersAsync(monitorTagId);
                }
                else
                {
                    await _unitOfWork.MonitorTagRepository.UnShareMonitorTagFromAllUsersAsync(monitorTagId);
                    await _unitOfWork.MonitorTagRepository.ShareMonitorTagWithUsersAsync(monitorTagId,
                        usersWhoHaveAccessIds);
                }
            }
            else
            {
                await _unitOfWork.MonitorTagRepository.UnShareMonitorTagFromAllUsersAsync(monitorTagId);
            }
        }

        /// <summary>
        /// Users are handled one after another; for each one, that user's full tag list is rebuilt,
        /// only tags that are shared or that the user created are kept, and they are sent to the
        /// group named by the user id.
        /// </summary>
        private async Task _notifyRelatedWebUsersMonitorTagsChangedAsync(params string[] relatedUsers)
        {
            foreach (var relatedUser in relatedUsers)
            {
                // remoting invoke monitor tags updated on related hub clients
                var monitorTags = (await GetAllMonitorTagsByUserAsync(relatedUser)).Where(mt => mt.IsShared || mt.CreatorUserId == relatedUser).ToList();
                await _gatewayHubContext.Clients.Group(relatedUser).MonitorTagsUpdated(monitorTags);
            }
        }


        /// <summary>
        /// Guards the enrichment helpers; they all run before any repository call.
        /// </summary>
        private void ThrowIfNull(MonitorTagViewModel monitorTagViewModel)
        {
            if (monitorTagViewModel == null)
            {
                throw new System.ArgumentNullException(nameof(monitorTagViewModel));
            }
        }

        /// <summary>
        /// Raises RecordNotFoundException, which callers see as the faulted WhenAll.
        /// </summary>
        private async Task ThrowIfMonitorTagDoesNotExistAsync(int monitorTagId)
        {
            if (!await _unitOfWork.MonitorTagRepository.DoesMonitorTagExistAsync(monitorTagId))
            {
                throw new RecordNotFoundException($"Monitor tag with id {monitorTagId} does not exist!");
            }
        }

        /// <summary>
        /// The repository decides the permission; actionName only shapes the exception message,
        /// lower-cased.
        /// </summary>
        private async Task ThrowIfCurrentUserDoesNotHavePermissionToMonitorTagAsync(int monitorTagId, string actionName)
        {
            var currentUserId = _currentUserDataService.UserId.Value;
            if (!await _unitOfWork.MonitorTagRepository.DoesUserHavePermissionToMonitorTagAsync(monitorTagId,currentUserId))
            {
                throw new AccessRestrictedException(
                    $"User with Id {currentUserId} cannot {actionName.ToLower()} monitor tag, " +
                    $"because user does not have permission to monitor tag with id {monitorTagId}");
            }
        }

        /// <summary>
        /// Loading through GetMonitorTagByIdAsync also applies the existence and permission checks.
        /// Throws ArgumentException when any listed id equals the tag's creator.
        /// </summary>
        private async Task ThrowIfMonitorTagSharesWithCreatorUserId(int monitorTagToShareId, IEnumerable<string> userIds)
        {
            var monitorTagInfo = await GetMonitorTagByIdAsync(monitorTagToShareId);
            var monitorTagCreatorUserId = monitorTagInfo.CreatorUserId;
            if (userIds.Any(sharedUserId => sharedUserId == monitorTagCreatorUserId))
            {
                throw new System.ArgumentException("User cannot share monitor tag with himself.");
            }
        }

        /// <summary>
        /// Wraps the single id in an array and defers to the list overload.
        /// </summary>
        private async Task ThrowIfMonitorTagSharesWithCreatorUserId(int monitorTagToShareId, string userId)
        {
            await ThrowIfMonitorTagSharesWithCreatorUserId(monitorTagToShareId, new[] { userId });
        }

        /// <summary>
        /// Returns null for a null entity. Otherwise the steps run in sequence: shared users, then
        /// assigned keys, then the all-users flag, which needs SharedUsers already set.
        /// </summary>
        private async Task<MonitorTagViewModel> FillInMonitorTagModel(MonitorTag monitorTagEntity)
        {
            if (monitorTagEntity != null)
            {
                var monitorTagViewModel = _mapper.Map<MonitorTagViewModel>(monitorTagEntity);
                await AddSharedUserInfosToMonitorTagViewModelAsync(monitorTagViewModel);
                monitorTagViewModel.AssignedMonitorKeys =
                    await
                        _unitOfWork.MonitorTagRepository.GetAssignedMonitorKeysByMonitorTagIdAsync(
                            monitorTagViewModel.Id);

                return CalculateIsMonitorTagSharedWithAllUsers(monitorTagViewModel);
            }

            return null;
        }

        #endregion
    }
}
