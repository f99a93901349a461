using System.Threading.Tasks;
using Zenlelin.Domain.Core.Entities;

namespace Zenlelin.Infrastructure.Interfaces.Repositories
{
    public interface IRssTickerSettingsRepository
    {
        Task AddAsync(RssTickerSettings entity);
        /// <summary>
        /// Removal is keyed by playlist item id, not by the settings' own id.
        /// </summary>
        Task DeleteByPlaylistItemIdAsync(int playlistItemId);
    }
}
