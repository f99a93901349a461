using System.Threading.Tasks;
using Zenlelin.Domain.Core.Entities;

namespace Zenlelin.Infrastructure.Interfaces.Repositories
{
    public interface IBordersSettingsRepository
    {
        Task AddAsync(BordersSettings entity);
        /// <summary>
        /// Deletion goes by playlist item id, not by the settings' own key.
        /// </summary>
        Task DeleteByPlaylistItemIdAsync(int playlistItemId);
    }
}
