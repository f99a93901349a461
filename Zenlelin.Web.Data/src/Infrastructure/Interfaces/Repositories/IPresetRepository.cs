using System.Collections.Generic;
using System.Threading.Tasks;
using Zenlelin.Domain.Core.Entities.WallEntities;

namespace Zenlelin.Infrastructure.Interfaces.Repositories
{
    public interface IPresetRepository
    {
        Task<Preset> CreatePresetAsync(Preset preset);
        Task<Preset> GetPresetByIdAsync(int id);
        /// <summary>
        /// Presets are looked up by the machine's physical address, not by an id.
        /// </summary>
        Task<IEnumerable<Preset>> GetPresetsByMachineAsync(string physicalAddress);
        Task DeletePresetByIdAsync(int id);
        /// <summary>
        /// Only the title changes. No other preset field has an update method here.
        /// </summary>
        Task UpdatePresetTitleAsync(int id, string title);
    }
}
