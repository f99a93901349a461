using System.Threading.Tasks;
using Zenlelin.Domain.Core.Entities;

namespace Zenlelin.Infrastructure.Interfaces.Repositories
{
    public interface IPlaylistItemRepository
    {
        Task<PlaylistItem> GetOneAsync(int id);
        /// <summary>
        /// Returns an int rather than the stored item, unlike the link repository's AddAsync.
        /// </summary>
        Task<int> AddAsync(PlaylistItem entity);
        Task DeleteAsync(int[] ids);
    }
}
