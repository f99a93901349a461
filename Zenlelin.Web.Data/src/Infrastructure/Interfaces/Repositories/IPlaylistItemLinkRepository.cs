using System.Threading.Tasks;
using Zenlelin.Domain.Core.Entities;

namespace Zenlelin.Infrastructure.Interfaces.Repositories
{
    public interface IPlaylistItemLinkRepository
    {
        Task<PlaylistItemLink> AddAsync(PlaylistItemLink entity);
        /// <summary>
        /// Several links are removed in one call, passed as an array of ids.
        /// </summary>
        Task DeleteAsync(int[] ids);
    }
}
