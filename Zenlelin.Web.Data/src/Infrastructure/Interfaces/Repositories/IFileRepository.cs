using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Zenlelin.Domain.Core.Entities;

namespace Zenlelin.Infrastructure.Interfaces.Repositories
{
    public interface IFileRepository
    {
        /// <summary>
        /// Files are keyed by a string guid, while playlists are keyed by int ids.
        /// </summary>
        Task<File> GetOneAsync(string guid);
        Task<File> GetFilePathAndNameByIdAsync(string guid);
        Task<IEnumerable<File>> GetRecentFilesByUserAsync(int count, string userId);
        Task<IEnumerable<File>> GetFilesByUserAsync(string userId);
        Task<IEnumerable<File>> GetFilesBySharedDirectoryAsync(string path);
        /// <summary>
        /// Synchronous twin of GetFilesBySharedDirectoryAsync, for callers that cannot await.
        /// </summary>
        IEnumerable<File> GetFilesBySharedDirectory(string path);
        Task<File> AddAsync(File entity);
        Task SetDateUpdatedAsync(string sharedFolderPath, string fileName, DateTime dateUpdated);
        Task<IEnumerable<string>> DeleteFilesAndSelectTitlesByUserAsync(string uid);
        Task<IEnumerable<string>> DeleteFilesAndSelectTitlesByPlaylistAsync(int playlistId);
        Task DeleteFilesBySharedFolderAsync(string path);
        Task DeleteFileByNameAsync(string path, string fileName);
        /// <summary>
        /// Takes an array, so one call can remove several files.
        /// </summary>
        Task DeleteAsync(string[] guids);
    }
}
