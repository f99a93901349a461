/*
 * Declares asynchronous playlist management. It covers creating, reading, updating and deleting
 * playlists by integer id, listing playlists per user or company, and sharing or discarding them
 * through UserPlaylistRelation entities. It also opens playlist files as streams. Create and
 * update both return a DisplayPlaylistViewModel. DeletePlaylistByUserAsync takes a string id,
 * while DeletePlaylistAsync takes an int.
 */
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.ViewModels.PlaylistViewModels;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Zenlelin.Services.Interfaces
{
    public interface IPlaylistService
    {
        Task<DisplayPlaylistViewModel> AddPlaylistAsync(CreatePlaylistViewModel createPlaylistViewModel);
        Task DeletePlaylistAsync(int id);
        Task<DisplayPlaylistViewModel> GetPlaylistByIdAsync(int id);
        /// <summary>
        /// Returns the PlaylistItem entity itself, whereas GetPlaylistByIdAsync returns a view
        /// model.
        /// </summary>
        Task<PlaylistItem> GetPlaylistItemByIdAsync(int id);
        Task<List<Playlist>> GetPlaylistsByUserAsync(string uid);
        Task<IEnumerable<PlaylistsByUserShortViewModel>> GetUserPlaylistsByCompanyAsync();
        Task<PlaylistsByUserViewModel> GetOwnedPlaylistsByUserIdAsync(string userId);
        Task<List<PlaylistsByUserViewModel>> GetUserPlaylistsAsync();
        Task<DisplayPlaylistViewModel> UpdatePlaylistAsync(UpdatePlaylistViewModel updatePlaylistViewModel);
        Task SharePlaylistWithUserAsync(UserPlaylistRelation target);
        Task DiscardPlaylistFromUserAsync(UserPlaylistRelation target);
        Task RequestWebUserToRefreshPlaylistsAsync(string uid);
        Task DeletePlaylistByUserAsync(string id);
        /// <summary>
        /// Opens a playlist file where the server keeps it (its shared folder or Files); the caller disposes it.
        /// </summary>
        Task<FileStream> GetFileAsync(string fileId);
    }
}
