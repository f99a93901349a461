using System.Collections.Generic;
using System.Threading.Tasks;
using Zenlelin.Domain.Core.Entities;

namespace Zenlelin.Infrastructure.Interfaces.Repositories
{
    public interface ILauncherFeaturesRepository
    {
        /// <summary>
        /// Features are looked up per launcher and playlist item pair, not per launcher alone.
        /// </summary>
        Task<IEnumerable<LauncherFeature>> GetAllByLauncherId(int launcherId, int playlistItemId);
        Task SetLauncherFeature(int launcherId, string featureKey, string featureValue, int playlistItemId);
    }
}
