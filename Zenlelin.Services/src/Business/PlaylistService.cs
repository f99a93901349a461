/*
 * Manages playlists for the signed-in user: it reads them, creates and rewrites them together with
 * their items, item links, inner links and RSS, timer and border settings, deletes them with their
 * files, and keeps the user-to-playlist sharing relations. Every write goes through the
 * unit-of-work repositories, and affected parties are then told over the SignalR hub. Web clients
 * are addressed by groups named after user ids, and desktop machines by groups named after their
 * physical address. Public methods take the caller's identity from the current-user service. They
 * typically check access, write, reload the stored playlist so nested data is current, and then
 * notify.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using Zenlelin.Common.Helpers;
using Zenlelin.Domain.Core.Common.MonitorKey;
using Zenlelin.Domain.Core.Constants.Web;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.Exceptions;
using Zenlelin.Domain.Core.ViewModels.AccountViewModels.UserModels;
using Zenlelin.Domain.Core.ViewModels.PlaylistViewModels;
using Zenlelin.Infrastructure.Interfaces;
using Zenlelin.Models.RealTimeInteraction.CommandPackages;
using Zenlelin.Services.Interfaces;
using log4net;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.SignalR;
using File = System.IO.File;

namespace Zenlelin.Services.Business
{
    public class PlaylistService : IPlaylistService
    {
        /// <summary>
        /// Resolved once, when the service is constructed, from HttpContext.Current, so an instance
        /// can only be built while a request context exists. GetFileAsync falls back to this folder
        /// when a file record has no SharedDirectoryPath.
        /// </summary>
        private readonly string _root = HttpContext.Current.Server.MapPath("~/Files");
        private readonly ICurrentUserDataService _currentUserDataService;
        /// <summary>
        /// The same hub context serves two kinds of group: user ids for browser clients and machine
        /// physical addresses for desktop clients, as the Notify helpers below show.
        /// </summary>
        private readonly IHubContext _gatewayHubContext;
        private readonly ILog _log;
        private readonly IUnitOfWork _unitOfWork;
        private readonly UserManager<ApplicationUser> _userManager;
        private readonly IDirectoriesCheckerService _directoriesCheckerService;

        public PlaylistService(IUnitOfWork unitOfWork,
            ILog log,
            ICurrentUserDataService currentUserDataService,
            UserManager<ApplicationUser> userManager,
            IHubContext gatewayHubContext,
            IDirectoriesCheckerService directoriesCheckerService)
        {
            _unitOfWork = unitOfWork;
            _log = log;
            _gatewayHubContext = gatewayHubContext;
            _currentUserDataService = currentUserDataService;
            _userManager = userManager;
            _directoriesCheckerService = directoriesCheckerService;
        }

        /// <summary>
        /// Loads the playlist and runs it through BuildDisplayPlaylistViewModel, which also
        /// resolves the sharing users and the "shared with all" flag.
        /// </summary>
        public async Task<DisplayPlaylistViewModel> GetPlaylistByIdAsync(int id)
        {
            var playlist = await _unitOfWork.PlaylistsRepository.GetOneAsync(id);

            return await BuildDisplayPlaylistViewModel(playlist);
        }

        /// <summary>
        /// The filter compares against the current user's id, not against uid. For uid B requested
        /// by user A, B's unshared playlists are dropped and only shared ones remain.
        /// </summary>
        public async Task<List<Playlist>> GetPlaylistsByUserAsync(string uid)
        {
            return (await _unitOfWork.PlaylistsRepository.GetPlaylistsByUserAsync(uid)).ToList().Where(p => p.UserId == _currentUserDataService.UserId.Value || p.IsShared).ToList();
        }

        public async Task<IEnumerable<PlaylistsByUserShortViewModel>> GetUserPlaylistsByCompanyAsync()
        {
            // Active users of the caller's company are projected and materialised first, so the
            // two repository calls below receive a plain id list.
            var users = _userManager.Users.Where(u => u.CompanyId == _currentUserDataService.CompanyId.Value && u.IsActive).Select(u => new { u.Id, u.FirstName, u.LastName, u.CompanyId }).ToList();

            var uids = users.Select(u => u.Id).ToList();

            // Both lists are fetched in one call each for all users and then split per user in
            // memory by UserId.
            var allOwnedPlaylists = await _unitOfWork.PlaylistsRepository.GetPlaylistsOwnedByUsersAsync(uids);

            var allSharedPlaylists = await _unitOfWork.PlaylistsRepository.GetPlaylistsSharedWithUsersAsync(uids);

            // The outer Select and both inner Where calls are deferred. Each enumeration of the
            // result rebuilds the view models and re-filters the two fetched lists.
            return users.Select(user => new PlaylistsByUserShortViewModel
            {
                User = new PersonalDataViewModel() { Id = user.Id, FirstName = user.FirstName, LastName = user.LastName, CompanyId = user.CompanyId },
                OwnedPlaylists = allOwnedPlaylists.Where(x => x.UserId == user.Id),
                SharedPlaylists = allSharedPlaylists.Where(x => x.UserId == user.Id)
            });
        }

        public async Task<PlaylistsByUserViewModel> GetOwnedPlaylistsByUserIdAsync(string userId)
        {
            var currentUserId = _currentUserDataService.UserId.Value;

            // FirstOrDefault yields null for an unknown id, and the member accesses below then
            // throw a NullReferenceException.
            var userToDelete = this._userManager.Users.FirstOrDefault(u => u.Id == userId);
            // Access rules for looking at another user: a non-admin must be that user's creator,
            // and an admin must be in the same company. For example, non-admin A may view B only
            // if B.CreatorUserId is A, and admin A in company 1 is refused for B in company 2.
            // Requesting yourself skips both checks.
            if (currentUserId != userId)
            {
                if (!await _unitOfWork.UserRepository.CheckUserIsAdmin(currentUserId))
                {
                    if (userToDelete.CreatorUserId != currentUserId)
                    {
                        throw new AccessForbiddenException(ExceptionMessagesWebConstants.NoPermissionToDeleteThisUser);
                    }
                }
                else if (_currentUserDataService.CompanyId.Value != userToDelete.CompanyId)
                {
                    throw new AccessForbiddenException(ExceptionMessagesWebConstants.NoPermissionToDeleteThisUser);
                }
            }

            var user = new PersonalDataViewModel
            {
                FirstName = userToDelete.FirstName,
                LastName = userToDelete.LastName,
                Id = userToDelete.Id,
                Email = userToDelete.Email,
                Language = userToDelete.Language,
                CompanyId = userToDelete.CompanyId
            };

            // Only owned playlists are filled here, and SharedPlaylists stays unset.
            return new PlaylistsByUserViewModel
            {
                User = user,
                OwnedPlaylists = (await _unitOfWork.PlaylistsRepository.GetPlaylistsOwnedByUserAsync(userToDelete.Id)).ToList()
            };
        }

        /// <summary>
        /// Always returns a one-element list describing the current user, holding both the owned
        /// and the shared playlists.
        /// </summary>
        public async Task<List<PlaylistsByUserViewModel>> GetUserPlaylistsAsync()
        {
            var user = this._userManager.Users.Where(x => x.Id == _currentUserDataService.UserId.Value).FirstOrDefault();
            var model = new List<PlaylistsByUserViewModel>();
            var playlistsByUserViewModel = new PlaylistsByUserViewModel
            {
                User = new PersonalDataViewModel
                {
                    FirstName = user.FirstName,
                    LastName = user.LastName,
                    Id = user.Id,
                    Email = user.Email,
                    Language = user.Language,
                    CompanyId = user.CompanyId
                },
                OwnedPlaylists = (await _unitOfWork.PlaylistsRepository.GetPlaylistsOwnedByUserAsync(user.Id)).ToList(),
                SharedPlaylists = (await _unitOfWork.PlaylistsRepository.GetPlaylistsSharedWithUserAsync(user.Id)).ToList()
            };
            model.Add(playlistsByUserViewModel);

            return model;
        }

        public async Task<DisplayPlaylistViewModel> AddPlaylistAsync(CreatePlaylistViewModel createPlaylistViewModel)
        {
            var playlist = new Playlist();
            _log.Info($"AddPlaylistAsync - Adding playlists by user {_currentUserDataService.UserName.Value}");

            // Owner, company and IsActive come from the caller and fixed values, never from the
            // incoming model.
            playlist.UserId = _currentUserDataService.UserId.Value;
            playlist.CompanyId = _currentUserDataService.CompanyId.Value;
            playlist.IsActive = true;
            playlist.PlaylistTitle = createPlaylistViewModel.PlaylistTitle;
            playlist.PlaylistDescription = createPlaylistViewModel.PlaylistDescription;
            playlist.IsRepeated = createPlaylistViewModel.IsRepeated;
            playlist.MachinePhysicalAddress = createPlaylistViewModel.MachinePhysicalAddress;
            playlist.IsShared = createPlaylistViewModel.IsShared;
            playlist.IsAndroid = createPlaylistViewModel.IsAndroid;
            playlist.PdfPlaylistId = createPlaylistViewModel.PdfPlaylistId;
            playlist.Transition = createPlaylistViewModel.Transition;
            playlist.FitToVideoSize = createPlaylistViewModel.FitToVideoSize;
            playlist.IsTouchAllowed = createPlaylistViewModel.IsTouchAllowed;

            // The playlist must be inserted first, because the returned id is the foreign key that
            // every item added below receives.
            var addedPlaylistId = await _unitOfWork.PlaylistsRepository.AddAsync(playlist);

            _log.Info($"AddPlaylistAsync - Playlist {addedPlaylistId} added to the DB by user {_currentUserDataService.UserName.Value}");

            await AddPlaylistItemsAsync(createPlaylistViewModel.PlaylistItems, addedPlaylistId, createPlaylistViewModel.IsAndroid);

            // Sharing runs only when an id list is sent; an empty list still enters
            // SharePlaylistAsync. IsSharedWithAllUsers has no effect when the list is null.
            if (createPlaylistViewModel.UsersWhoHaveAccessIds != null)
            {
                await SharePlaylistAsync(createPlaylistViewModel.UsersWhoHaveAccessIds, addedPlaylistId, 
                    false, createPlaylistViewModel.IsSharedWithAllUsers,  createPlaylistViewModel.MachinePhysicalAddress);
            }

            // Reloaded so the notification and the returned model carry the stored items and
            // relations, not the incoming objects.
            var addedPlaylist = await _unitOfWork.PlaylistsRepository.GetOneAsync(addedPlaylistId);

            await NotifyRelatedWebUsersPlaylistChangedAsync(addedPlaylist);

            return await BuildDisplayPlaylistViewModel(addedPlaylist);
        }

        public async Task<DisplayPlaylistViewModel> UpdatePlaylistAsync(
            UpdatePlaylistViewModel updatePlaylistViewModel)
        {
            _log.Info($"UpdatePlaylistAsync - Updating playlists by user {_currentUserDataService.UserName.Value}");

            // On refusal, the caller's own clients get a fresh playlist list before the exception,
            // so their view resyncs with the server.
            if (!await _unitOfWork.PlaylistsRepository.CheckUserPlaylistAccessAsync(_currentUserDataService.UserId.Value, updatePlaylistViewModel.Id))
            {
                await NotifyRelatedWebUsersPlaylistChangedAsync(_currentUserDataService.UserId.Value);
                throw new AccessRestrictedException(ExceptionMessagesWebConstants.NoAccessToPlaylist);
            }

            // Computed before the entity is touched. For example, with a machine address set and
            // users [B, C] where C lacks access to that machine, IsShared is stored as false even
            // if the model asks for true. A null address or null list counts as full access.
            var allUsersHaveAccess = await AllUsersHaveAccess(updatePlaylistViewModel.MachinePhysicalAddress,
                updatePlaylistViewModel.UsersWhoHaveAccessIds);

            var target = await _unitOfWork.PlaylistsRepository.GetOneAsync(updatePlaylistViewModel.Id);

            target.IsActive = true;
            target.PlaylistTitle = updatePlaylistViewModel.PlaylistTitle;
            target.PlaylistDescription = updatePlaylistViewModel.PlaylistDescription;
            target.IsRepeated = updatePlaylistViewModel.IsRepeated;
            target.IsAndroid = updatePlaylistViewModel.IsAndroid;
            target.IsShared = allUsersHaveAccess && updatePlaylistViewModel.IsShared;
            target.MachinePhysicalAddress = updatePlaylistViewModel.MachinePhysicalAddress;
            target.Transition = updatePlaylistViewModel.Transition;
            target.FitToVideoSize = updatePlaylistViewModel.FitToVideoSize;
            target.IsTouchAllowed = updatePlaylistViewModel.IsTouchAllowed;

            await _unitOfWork.PlaylistsRepository.UpdateAsync(target);

            // Stored items whose Id is absent from the incoming list are deleted first. For
            // example, stored ids {1, 2, 3} with incoming ids {1, 3} deletes item 2. An empty
            // incoming list deletes them all.
            await _unitOfWork.PlaylistItemsRepository.DeleteAsync(target.PlaylistItems.Where(item => updatePlaylistViewModel.PlaylistItems.Any(updatedItem => updatedItem.Id == item.Id) == false)
                .Select(item => item.Id).ToArray());

            // Positions follow the incoming order starting at 1, so the client's list order
            // becomes the play order.
            for (var i = 0; i < updatePlaylistViewModel.PlaylistItems.Count; i++)
            {
                await UpdatePlaylistItemAsync(updatePlaylistViewModel.PlaylistItems[i], updatePlaylistViewModel.Id, i);
            }

            // Called after all items and links have been written and before sharing is applied.
            await _directoriesCheckerService.UpdatePathsAsync();

            if (updatePlaylistViewModel.UsersWhoHaveAccessIds != null)
            {
                // isUpdating is true here, so relations for users no longer listed are removed and
                // only new ones are added.
                await SharePlaylistAsync(updatePlaylistViewModel.UsersWhoHaveAccessIds, target.Id,
                    true, updatePlaylistViewModel.IsSharedWithAllUsers, updatePlaylistViewModel.MachinePhysicalAddress);
            }

            _log.Info($"UpdatePlaylistAsync - Updated playlists by user {_currentUserDataService.UserName.Value}");

            var updatedPlaylist = await _unitOfWork.PlaylistsRepository.GetOneAsync(target.Id);

            // Only the owner's clients get the updated playlist here; users affected by sharing
            // changes are notified inside SharePlaylistAsync.
            NotifyRelatedWebUsersPlaylistChanged(new List<string> { target.UserId }, updatedPlaylist);

            // Each monitor that has this playlist assigned gets a ChangeScreen push, and each
            // distinct machine among them gets one PlaylistChanged push.
            var monitorsRelatedToPlaylist = (await _unitOfWork.MonitorsRepository.GetByAssignedPlaylistAsync(updatedPlaylist.Id)).ToList();
            NotifyDesktopAboutChangesInAssignedPlaylist(monitorsRelatedToPlaylist);
            NotifyDesktopsAboutChangesInPlaylist(updatedPlaylist, monitorsRelatedToPlaylist);

            return await BuildDisplayPlaylistViewModel(updatedPlaylist);
        }

        public async Task DeletePlaylistAsync(int id)
        {
            _log.Info($"DeletePlaylistAsync - Deleting playlist {id} by user {_currentUserDataService.UserName.Value}");

            var playlistToBeDeleted = await _unitOfWork.PlaylistsRepository.GetOneAsync(id);

            // Only the owner may delete. Shared users get AccessRestrictedException even if they
            // can edit through CheckUserPlaylistAccessAsync.
            if (_currentUserDataService.UserId.Value != playlistToBeDeleted.UserId)
            {
                throw new AccessRestrictedException(ExceptionMessagesWebConstants.NoAccessToPlaylist);
            }

            // Files are removed from disk before the database rows; failures on single files are
            // only logged, so the delete still proceeds.
            await DeleteUserPlaylistsFilesAsync(id);

            // Captured before DeleteAsync, so the removal notice can still reach everyone who was
            // related to the playlist.
            var relatedUsers = await _unitOfWork.PlaylistsRepository.SelectUsersRelatedToPlaylistSharingConsideredAsync(id, true);
            await _unitOfWork.PlaylistsRepository.DeleteAsync(new[] { id });

            _log.Info($"DeletePlaylistAsync - Deleted playlist {id} by user {_currentUserDataService.UserName.Value}");

            NotifyRelatedWebUsersPlaylistRemoved(relatedUsers, id);
        }

        public async Task DeletePlaylistByUserAsync(string id)
        {
            _log.Info($"DeletePlaylistByUserAsync - Deleting playlist by user {id}");

            // The repository removes all playlists of the given user and returns the ids whose
            // lists must be refreshed; each then receives its full filtered list.
            var relatedUsers = await _unitOfWork.PlaylistsRepository.DeletePlaylistsByUser(id);

            _log.Info($"DeletePlaylistByUserAsync - Deleted playlist by user {id}");

            await NotifyRelatedWebUsersPlaylistChangedAsync(relatedUsers.ToArray());
        }

        public async Task<FileStream> GetFileAsync(string fileId)
        {
            // An unknown id becomes a FileNotFoundException whose message is formatted with the
            // id.
            var file = await _unitOfWork.FilesRepository.GetFilePathAndNameByIdAsync(fileId)
                ?? throw new FileNotFoundException(string.Format(ExceptionMessagesWebConstants.FileNotFoundMessage, fileId));

            // FileMode.Open throws if the file is missing on disk. The caller owns the returned
            // stream and must dispose it.
            return new FileStream(Path.Combine(file.SharedDirectoryPath ?? _root, file.FileName), FileMode.Open, FileAccess.Read);
        }

        public async Task SharePlaylistWithUserAsync(UserPlaylistRelation target)
        {
            _log.Info($"SharePlaylistWithUserAsync - Sharing playlist {target?.PlaylistId} with user {target?.UserId} "
                + $"by user {_currentUserDataService.UserName.Value}");

            var playlist = await _unitOfWork.PlaylistsRepository.GetOneAsync(target.PlaylistId);
            // A playlist bound to a machine may only be shared with users who have access to that
            // machine; a playlist without an address skips the check.
            if (playlist.MachinePhysicalAddress != null &&
                !await _unitOfWork.MachinesRepository.CheckUserMachineAccessAsync(target.UserId,
                    playlist.MachinePhysicalAddress))
            {
                throw new AccessRestrictedException(ExceptionMessagesWebConstants
                    .PlaylistIsLocalAndUserNotHaveAccessToTargetMachine);
            }

            await _unitOfWork.PlaylistsRepository.AddUserPlaylistRelationsAsync(target);

            _log.Info($"SharePlaylistWithUserAsync - Shared playlist {target?.PlaylistId} with user {target?.UserId} "
                + $"by user {_currentUserDataService.UserName.Value}");

            // Pushes each related user's complete filtered list rather than the single playlist.
            await NotifyRelatedWebUsersPlaylistsChangedAsync(target.PlaylistId);
        }

        public async Task DiscardPlaylistFromUserAsync(UserPlaylistRelation target)
        {
            _log.Info($"DiscardPlaylistFromUserAsync - Discard playlist {target?.PlaylistId} from user {target?.UserId} "
                + $"by user {_currentUserDataService.UserName.Value}");

            // The relation is removed first, so the follow-up push reflects the state after
            // removal.
            await _unitOfWork.PlaylistsRepository.RemoveUserPlaylistRelationsAsync(target);

            _log.Info($"DiscardPlaylistFromUserAsync - Discarded playlist {target?.PlaylistId} from user {target?.UserId} "
                + $"by user {_currentUserDataService.UserName.Value}");

            await NotifyRelatedWebUsersPlaylistsChangedAsync(target.PlaylistId);
        }

        public async Task RequestWebUserToRefreshPlaylistsAsync(string uid)
        {
            string userId = _currentUserDataService.UserId.Value;

            // Both ids go into the params array. When uid equals the caller, that user receives
            // two identical pushes.
            await NotifyRelatedWebUsersPlaylistChangedAsync(uid, userId);
        }

        public async Task<PlaylistItem> GetPlaylistItemByIdAsync(int id)
        {
            return await _unitOfWork.PlaylistItemsRepository.GetOneAsync(id);
        }

        private async Task AddPlaylistItemsAsync(List<PlaylistItem> playlistItems, int playlistId, bool isAndroid)
        {
            foreach (var playlistItem in playlistItems)
            {
                // A LauncherId of 0 is stored as null, meaning no launcher.
                if (playlistItem.LauncherId == 0)
                {
                    playlistItem.LauncherId = null;
                }

                playlistItem.PlaylistId = playlistId;

                // IndexOf uses the list's equality, so items [a, b, c] get positions 1, 2 and 3.
                // If the same instance appears twice, both copies get the position of the first
                // one.
                playlistItem.Position = playlistItems.IndexOf(playlistItem) + 1;

                var addedPlaylistItemId = await _unitOfWork.PlaylistItemsRepository.AddAsync(playlistItem);
                _log.Info($"AddPlaylistAsync - Playlist item {addedPlaylistItemId} added to the DB");

                // Each optional child setting is linked to the newly returned item id before its
                // own insert; a null setting is simply skipped.
                if (playlistItem.RssConfigs != null)
                {
                    playlistItem.RssConfigs.PlaylistItemId = addedPlaylistItemId;
                    await _unitOfWork.RssTickerSettingsRepository.AddAsync(playlistItem.RssConfigs);
                    _log.Info("AddPlaylistAsync - RSS config added to the DB");
                }

                if (playlistItem.BordersSettings != null)
                {
                    playlistItem.BordersSettings.PlaylistItemId = addedPlaylistItemId;
                    await _unitOfWork.BordersSettingsRepository.AddAsync(playlistItem.BordersSettings);
                    _log.Info("AddPlaylistAsync - Borders settings added to the DB");
                }

                if (playlistItem.TimerConfig != null)
                {
                    playlistItem.TimerConfig.PlaylistItemId = addedPlaylistItemId;
                    await _unitOfWork.TimerConfigRepository.AddAsync(playlistItem.TimerConfig);
                    _log.Info("AddPlaylistAsync - Timer config added to the DB");
                }

                if (playlistItem.PlaylistItemLinks != null)
                {
                    foreach (var playlistItemLink in playlistItem.PlaylistItemLinks)
                    {
                        playlistItemLink.PlaylistItemId = addedPlaylistItemId;
                        // The link repository returns the stored entity, whose Id becomes the
                        // foreign key of the inner links inserted below.
                        var addedItemLink = await _unitOfWork.PlaylistItemLinksRepository.AddAsync(playlistItemLink);
                        _log.Info($"AddPlaylistAsync - Playlist item link {playlistItemLink?.Link} {playlistItemLink?.FileId} added to the DB");

                        if (playlistItemLink.InnerItemLinks?.Any() == true)
                        {
                            foreach (var innerLink in playlistItemLink.InnerItemLinks)
                            {
                                innerLink.PlaylistItemLinkId = addedItemLink.Id;
                                await _unitOfWork.InnerItemLinksRepository.AddAsync(innerLink);
                                _log.Info($"AddPlaylistAsync - Inner item link {innerLink?.Link} added to the DB");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// AddAsync serves for both existing and new items here. The id it returns is the key used
        /// for every child row written below.
        /// </summary>
        private async Task UpdatePlaylistItemAsync(PlaylistItem playlistItem, int playlistId, int index)
        {
            _log.Info($"UpdatePlaylistItemAsync - Updating playlist item for playlist {playlistId}");

            if (playlistItem.LauncherId == 0)
            {
                playlistItem.LauncherId = null;
            }

            playlistItem.Position = index + 1;
            playlistItem.PlaylistId = playlistId;
            var updatedPlaylistItemId = await _unitOfWork.PlaylistItemsRepository.AddAsync(playlistItem);

            // Reloading the stored item yields the links it had before this update, which are then
            // compared with the incoming ones.
            var itemLinks = (await _unitOfWork.PlaylistItemsRepository.GetOneAsync(updatedPlaylistItemId)).PlaylistItemLinks;

            // Delete itemLinks not included in updated model.
            var itemLinksForDelete = itemLinks?.Where(x => playlistItem.PlaylistItemLinks?.Any(y => y.Id == x.Id) != true)?.Select(x => x.Id)?.ToArray();
            // If the incoming item has no link list at all, the comparison is true for every
            // stored link and all of them are deleted.
            if (itemLinksForDelete?.Any() == true) await _unitOfWork.PlaylistItemLinksRepository.DeleteAsync(itemLinksForDelete);

            // For RSS, timer and border settings alike, a present setting is written against the
            // returned item id, and a null one removes the stored setting for this item.
            if (playlistItem.RssConfigs != null)
            {
                playlistItem.RssConfigs.PlaylistItemId = updatedPlaylistItemId;
                await _unitOfWork.RssTickerSettingsRepository.AddAsync(playlistItem.RssConfigs);
            }
            else await _unitOfWork.RssTickerSettingsRepository.DeleteByPlaylistItemIdAsync(playlistItem.Id);

            if (playlistItem.TimerConfig != null)
            {
                playlistItem.TimerConfig.PlaylistItemId = updatedPlaylistItemId;
                await _unitOfWork.TimerConfigRepository.AddAsync(playlistItem.TimerConfig);
            }
            else await _unitOfWork.TimerConfigRepository.DeleteByPlaylistItemIdAsync(playlistItem.Id);

            if (playlistItem.BordersSettings != null)
            {
                playlistItem.BordersSettings.PlaylistItemId = updatedPlaylistItemId;
                await _unitOfWork.BordersSettingsRepository.AddAsync(playlistItem.BordersSettings);
            }
            else await _unitOfWork.BordersSettingsRepository.DeleteByPlaylistItemIdAsync(playlistItem.Id);

            // A null link list is treated as empty, so no link writes happen.
            foreach (var playlistItemLink in playlistItem.PlaylistItemLinks ?? Enumerable.Empty<PlaylistItemLink>())
            {
                await UpdatePlaylistItemLinkAsync(playlistItemLink, updatedPlaylistItemId);
            }

        }

        private async Task UpdatePlaylistItemLinkAsync(PlaylistItemLink playlistItemLink, int id)
        {
            playlistItemLink.PlaylistItemId = id;

            // The returned entity carries the inner links stored for this link, which drive the
            // deletion below.
            var updatedItemLink = await _unitOfWork.PlaylistItemLinksRepository.AddAsync(playlistItemLink);
            _log.Info($"UpdatePlaylistItemAsync - Item {playlistItemLink.Link} {playlistItemLink.FileId} added");

            // Delete innerLinks not included in updated model.
            var innerLinksForDelete = updatedItemLink.InnerItemLinks?.Where(x => playlistItemLink.InnerItemLinks.Any(y => y.Id == x.Id) == false)?.Select(x => x.Id)?.ToArray();
            if (innerLinksForDelete?.Any() == true) await _unitOfWork.InnerItemLinksRepository.DeleteAsync(innerLinksForDelete);

            // Each incoming inner link is written with the stored link's Id as its parent key.
            if (playlistItemLink.InnerItemLinks?.Any() == true)
            {
                foreach (var innerLink in playlistItemLink.InnerItemLinks)
                {
                    innerLink.PlaylistItemLinkId = updatedItemLink.Id;
                    await _unitOfWork.InnerItemLinksRepository.AddAsync(innerLink);
                    _log.Info($"UpdatePlaylistItemAsync - Inner item {innerLink.Link} added");
                }
            }
        }

        /// <summary>
        /// Returns true without any lookup when either argument is null, and true for an empty
        /// list. Otherwise it stops at the first user who fails CheckUserMachineAccessAsync and
        /// returns false.
        /// </summary>
        private async Task<bool> AllUsersHaveAccess(string physicalAddress, IEnumerable<string> usersWhoHaveAccessIds)
        {
            if (physicalAddress != null && usersWhoHaveAccessIds != null)
            {
                foreach (var userId in usersWhoHaveAccessIds)
                {
                    var doesUserHaveAccess = await _unitOfWork.MachinesRepository.CheckUserMachineAccessAsync(userId, physicalAddress);

                    if (!doesUserHaveAccess)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        private async Task SharePlaylistAsync(IEnumerable<string> usersWhoHaveAccessIds, int playlistId,
            bool isUpdating, bool isSharedWithAllUsers, string physicalAddress)
        {
            _log.Info($"SharePlaylistAsync - Share playlist {playlistId} with users");

            var allUsersHaveAccess = await AllUsersHaveAccess(physicalAddress, usersWhoHaveAccessIds);

            // As in UpdatePlaylistAsync, the caller's clients are refreshed before the exception,
            // so their state matches the server.
            if (!allUsersHaveAccess)
            {
                await NotifyRelatedWebUsersPlaylistChangedAsync(_currentUserDataService.UserId.Value);
                throw new AccessRestrictedException(ExceptionMessagesWebConstants.OneOrMoreUserNotHaveAccessToLocationOfPlaylist);
            }

            var usersToNotify = new List<string>();

            // Update without share-all works out the difference from the stored relations. For
            // example, old {A, B} and new {B, C} removes A, notifies A, B, C plus the users the
            // repository reports, and narrows the list to {C}, so that only new relations are
            // added.
            if (isUpdating && !isSharedWithAllUsers)
            {
                var oldRelrelations = (await _unitOfWork.PlaylistsRepository.SelectUserPlaylistsRelationsByPlaylistAsync(playlistId)).Select(up => up.UserId);
                usersToNotify.AddRange(await _unitOfWork.PlaylistsRepository.SelectUsersRelatedToPlaylistSharingConsideredAsync(playlistId, true));

                var remove = oldRelrelations.Where(x => !usersWhoHaveAccessIds.Contains(x));
                await _unitOfWork.PlaylistsRepository.RemoveUserPlaylistRelationsAsync(remove.Select(x => new UserPlaylistRelation { UserId = x, PlaylistId = playlistId }).ToArray());
                // Union also removes duplicates, so each user receives one push at the end.
                usersToNotify = usersToNotify.Union(usersWhoHaveAccessIds).Union(oldRelrelations).ToList();

                usersWhoHaveAccessIds = usersWhoHaveAccessIds.Where(x => !oldRelrelations.Contains(x));
            }

            // Share-all depends on role: Administrator delegates to the repository, Category
            // Manager adds explicit relations to the other users of its categories, and any other
            // role adds nothing and only logs. The role names are compared as exact strings.
            if (isSharedWithAllUsers)
            {
                var userId = _currentUserDataService.UserId.Value;
                var userRoles = await _userManager.GetRolesAsync(userId);
                if (userRoles.Contains("Administrator"))
                {
                    await _unitOfWork.PlaylistsRepository.SharePlaylistWithAllUsersAsync(playlistId);
                }
                else if (userRoles.Contains("Category Manager"))
                {
                    var userIds = await this._unitOfWork.DeviceCategoryRepository.SelectUserIdsRelatedToUserCategoryByUserIdAsync(userId);

                    if (userIds != null && userIds.Any())
                    {
                        // The caller's own id is excluded so the owner gets no relation to their
                        // own playlist.
                        var relations = userIds.Where(x => x != userId).Select(x => new UserPlaylistRelation { PlaylistId = playlistId, UserId = x }).ToArray();
                        await _unitOfWork.PlaylistsRepository.AddUserPlaylistRelationsAsync(relations);
                    }
                }

                _log.Info($"SharePlaylistAsync - Shared playlist {playlistId} with all users");
            }
            else
            {
                // Besides the listed ids, users to whom the caller shares all playlists are always
                // added; Union already removes duplicates.
                var usersRelatedWithCurrentUser =
                   await _unitOfWork.PlaylistsRepository.GetUserIdsWhomeAllPlaylistsAreSharedFromUserAsync(_currentUserDataService.UserId.Value);

                usersWhoHaveAccessIds = usersWhoHaveAccessIds.Union(usersRelatedWithCurrentUser).Distinct();
                var userPlaylistRelations = usersWhoHaveAccessIds
                    .Select(x => new UserPlaylistRelation { PlaylistId = playlistId, UserId = x }).ToArray();

                await _unitOfWork.PlaylistsRepository.AddUserPlaylistRelationsAsync(userPlaylistRelations);

                _log.Info($"SharePlaylistAsync - Shared playlist {playlistId} with userPlaylistRelations");
            }

            var updatedPlaylist = await _unitOfWork.PlaylistsRepository.GetOneAsync(playlistId);
            // usersToNotify is filled only in the update-without-share-all branch. In other cases
            // the helper returns at its empty-list check, and AddPlaylistAsync sends its own
            // notice afterwards.
            NotifyRelatedWebUsersPlaylistChanged(usersToNotify, updatedPlaylist);
        }

        private async Task<DisplayPlaylistViewModel> BuildDisplayPlaylistViewModel(Playlist playlist)
        {
            // allowedUsers is the list of related users, which the repository builds without
            // looking at the IsShared flag.
            var allowedUsers = await _unitOfWork.PlaylistsRepository.SelectUsersRelatedToPlaylistSharingNotConsideredAsync(playlist.Id);
            var usersWhoHaveAccess = FilterAllowedUsersWhoHaveAccessToPlaylist(allowedUsers);

            // Counts every user in the store except the owner, with no company filter. With 10
            // users that gives 9, and the flag is true only when exactly 9 users are related.
            var usersNumberToCompare = _userManager.Users.Count(user => user.Id != playlist.UserId);

            return new DisplayPlaylistViewModel
            {
                Id = playlist.Id,
                IsRepeated = playlist.IsRepeated,
                MachinePhysicalAddress = playlist.MachinePhysicalAddress,
                PlaylistDescription = playlist.PlaylistDescription,
                PlaylistItems = playlist.PlaylistItems,
                PlaylistTitle = playlist.PlaylistTitle,
                UsersWhoHaveAccess = usersWhoHaveAccess,
                DateCreated = playlist.DateCreated,
                IsShared = playlist.IsShared,
                IsSharedWithAllUsers = allowedUsers.Count() == usersNumberToCompare,
                IsAndroid = playlist.IsAndroid,
                Transition = playlist.Transition,
                FitToVideoSize = playlist.FitToVideoSize,
                IsTouchAllowed = playlist.IsTouchAllowed
            };
        }

        /// <summary>
        /// Administrators and Category Managers get the full mapped list, and any other role gets
        /// an empty list, so such callers never see who else has access.
        /// </summary>
        private List<PersonalDataViewModel> FilterAllowedUsersWhoHaveAccessToPlaylist(IEnumerable<ApplicationUser> users)
        {
            var user = _userManager.Users.FirstOrDefault(u => u.Id == this._currentUserDataService.UserId.Value);

            var roles = this._userManager.GetRoles(this._currentUserDataService.UserId.Value).ToList();

            if (roles.Contains("Administrator"))
            {
                return users.Select(u => new PersonalDataViewModel
                {
                    CompanyId = u.CompanyId,
                    Email = u.Email,
                    FirstName = u.FirstName,
                    Id = u.Id,
                    Language = u.Language,
                    LastName = u.LastName
                }).ToList();
            }

            if (roles.Contains("Category Manager"))
            {
                return users.Select(u => new PersonalDataViewModel
                {
                    CompanyId = u.CompanyId,
                    Email = u.Email,
                    FirstName = u.FirstName,
                    Id = u.Id,
                    Language = u.Language,
                    LastName = u.LastName
                }).ToList();
            }

            return new List<PersonalDataViewModel> { };
        }

        private async Task DeleteUserPlaylistsFilesAsync(int playlistId)
        {
            // The repository deletes the file records and returns their stored names, which are
            // resolved below under the application's Web.Server\Files folder rather than under
            // _root.
            var files = await _unitOfWork.FilesRepository.DeleteFilesAndSelectTitlesByPlaylistAsync(playlistId);

            var applicationRoot = ProjectDirectoryHelper.GetApplicationPath();

            foreach (var item in files)
            {
                try
                {
                    var path = applicationRoot + "\\Web.Server\\Files\\" + item;
                    // Videos also have a thumbnail beside them. For example, clip.mp4 also removes
                    // clip_preview.jpg in the same folder.
                    if (IsVideoFile(Path.GetExtension(path)))
                    {
                        var preview = Path.GetDirectoryName(path) + "\\" + Path.GetFileNameWithoutExtension(path) +
                                      "_preview.jpg";

                        if (File.Exists(preview))
                        {
                            File.Delete(preview);
                        }
                    }

                    if (File.Exists(path))
                    {
                        File.Delete(path);
                    }
                }
                catch
                {
                    _log.Error("Error during DeleteAccountAsync");
                }
            }
        }

        private bool IsVideoFile(string fileExtension)
        {
            // Contains uses ordinal string equality, so a file ending in ".MP4" is not treated as
            // a video and its preview is left in place.
            var acceptedVideoFileExtensions = new[] { ".mp4", ".avi", ".mov", ".wmv", ".flv", ".mkv", ".webm", ".mpeg", ".mpg" };

            return acceptedVideoFileExtensions.Contains(fileExtension);
        }

        private async Task NotifyRelatedWebUsersPlaylistsChangedAsync(int playlistId)
        {
            // Per related user, the list is filtered to playlists that user owns or that are
            // shared, the same rule as GetPlaylistsByUserAsync but relative to that user instead
            // of the caller. Each push is awaited.
            var relatedUsers = await _unitOfWork.PlaylistsRepository.SelectUsersRelatedToPlaylistSharingConsideredAsync(playlistId, true);
            foreach (var uid in relatedUsers)
            {
                var playlists = (await _unitOfWork.PlaylistsRepository.GetPlaylistsByUserAsync(uid)).ToList();
                var someList = new List<Playlist>();
                foreach (var item in playlists)
                {
                    if (item.IsShared || item.UserId == uid)
                    {
                        someList.Add(item);
                    }
                }
                await _gatewayHubContext.Clients.Group(uid).PlaylistsUpdated(someList);
            }
        }

        private async Task NotifyRelatedWebUsersPlaylistChangedAsync(Playlist playlist)
        {
            var relatedUsers = await _unitOfWork.PlaylistsRepository.SelectUsersRelatedToPlaylistSharingConsideredAsync(playlist.Id, true);
            // Only the owner's group is notified. The playlist is sent only when related users
            // exist and it is either shared or the owner is among them; otherwise nothing is
            // pushed.
            if (relatedUsers != null && relatedUsers.Any())
            {
                if (playlist.IsShared || relatedUsers.Contains(playlist.UserId))
                {
                    _gatewayHubContext.Clients.Group(playlist.UserId).PlaylistUpdated(playlist);
                }
            }
        }

        /// <summary>
        /// A single string argument binds to this params overload, while a Playlist argument binds
        /// to the overload above. The filtering matches NotifyRelatedWebUsersPlaylistsChangedAsync,
        /// but these pushes are not awaited.
        /// </summary>
        private async Task NotifyRelatedWebUsersPlaylistChangedAsync(params string[] relatedUsers)
        {
            foreach (var uid in relatedUsers)
            {
                var playlists = (await _unitOfWork.PlaylistsRepository.GetPlaylistsByUserAsync(uid)).ToList();
                var someList = new List<Playlist>();
                foreach (var item in playlists)
                {
                    if (item.IsShared || item.UserId == uid)
                    {
                        someList.Add(item);
                    }
                }
                _gatewayHubContext.Clients.Group(uid).PlaylistsUpdated(someList);
            }
        }

        private void NotifyRelatedWebUsersPlaylistRemoved(IEnumerable<string> relatedUsers, int playlistId)
        {
            foreach (var uid in relatedUsers)
            {
                // Only the id is sent, so clients drop the playlist locally without a list reload.
                _gatewayHubContext.Clients.Group(uid).PlaylistRemoved(playlistId);
            }
        }

        private void NotifyRelatedWebUsersPlaylistChanged(List<string> relatedUsers, Playlist playlist)
        {
            // A null or empty user list, or a null playlist, results in no push at all.
            if (relatedUsers == null || !relatedUsers.Any())
            {
                return;
            }

            if (playlist != null)
            {
                foreach (var uid in relatedUsers)
                {
                    _gatewayHubContext.Clients.Group(uid).PlaylistUpdated(playlist);
                }
            }
        }

        private void NotifyDesktopsAboutChangesInPlaylist(Playlist playlist, List<Monitor> monitors)
        {
            // Do not notify not active playlist`s monitor
            if (!playlist.IsActive)
            {
                return;
            }

            // One package is sent per distinct machine. For example, three monitors on two
            // machines produce two PlaylistChanged messages.
            monitors.Select(m => m.MachinePhysicalAddress).Distinct().ToList().ForEach(physicalAddress =>
            {
                var notifyIconTitle = "Playlist '" + playlist.PlaylistTitle + "' was changed";
                var updatePlaylistCommandPackage = new UpdatePlaylistCommandPackage
                {
                    NotifyIconTitle = notifyIconTitle,
                    NotifyIconText = playlist.PlaylistTitle,
                    Playlist = playlist
                };

                _gatewayHubContext.Clients.Group(physicalAddress).PlaylistChanged(updatePlaylistCommandPackage);
            });
        }

        private void NotifyDesktopAboutChangesInAssignedPlaylist(List<Monitor> monitorsRelatedToPlaylist)
        {
            // Unlike the method above, this sends one ChangeScreen per monitor, so a machine with
            // two assigned monitors receives two messages, each keyed by MonitorHandler.
            monitorsRelatedToPlaylist.ForEach(monitor =>
            {
                var model = new ChangeScreenCommandPackage
                {
                    NotifyIconTitle = "Assigned playlist`s content or metadata changed",
                    NotifyIconText = "Screen Id: " + monitor.MonitorHandler,
                    Screen = monitor,
                    ScreenId = monitor.MonitorHandler
                };

                _gatewayHubContext.Clients.Group(monitor.MachinePhysicalAddress).ChangeScreen(model);
            });
        }
    }
}
