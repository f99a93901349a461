/*
 * Declares preset operations, with machines identified by physical address. It covers creating one
 * or many presets, reading them by id or machine, renaming, deleting, applying and refreshing
 * them, and sending a preset to a user id.
 */
using Zenlelin.Domain.Core.ViewModels.WallsViewModels.PresetViewModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zenlelin.Services.Interfaces.Walls
{
    public interface IPresetService
    {
        Task StartPresetPackageCreationAsync(string physicalAddress);
        Task RefreshPresetAsync(string physicalAddress);
        Task NotifyUserWithPresetAsync(string userId, PresetViewModel preset);
        Task ApplyPresetAsync(string physicalAddress, PresetViewModel preset);
        Task<PresetViewModel> CreatePresetAsync(CreatePresetViewModel createPresetViewModel);
        Task<IEnumerable<PresetViewModel>> CreatePresetsAsync(IEnumerable<CreatePresetViewModel> createPresetViewModels);
        Task<PresetViewModel> GetPresetById(int id);
        Task<IEnumerable<PresetViewModel>> GetPresetsByMachine(string physicalAddress);
        Task DeletePresetByIdAsync(int id);
        /// <summary>
        /// Only the title changes through this member, since the interface has no whole-preset
        /// update.
        /// </summary>
        Task UpdatePresetTitleAsync(int id, string title);
    }
}
