using System.Threading.Tasks;
using Zenlelin.Domain.Core.Entities;

namespace Zenlelin.Infrastructure.Interfaces.Repositories
{
    public interface ITimerConfigRepository
    {
        Task AddAsync(TimerConfig entity);
        /// <summary>
        /// Removal is keyed by playlist item id, not by the config's own id.
        /// </summary>
        Task DeleteByPlaylistItemIdAsync(int playlistItemId);
    }
}
