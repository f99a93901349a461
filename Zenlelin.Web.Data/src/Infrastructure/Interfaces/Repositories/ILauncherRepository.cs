using System.Collections.Generic;
using System.Threading.Tasks;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.ViewModels.LauncherViewModels;

namespace Zenlelin.Infrastructure.Interfaces.Repositories
{
    public interface ILauncherRepository
    {
        /// <summary>
        /// The defaults differ: GetAllAsync includes disabled launchers unless told otherwise,
        /// while the other list queries exclude them.
        /// </summary>
        Task<IEnumerable<Launcher>> GetAllAsync(int idcompany, bool allowDisabled = true);
        Task<IEnumerable<Launcher>> GetByMachineAsync(string physicalAddress, bool allowDisabled = false);
        Task<IEnumerable<Launcher>> GetLocalByCompanyAsync(int idcompany, bool allowDisabled = false);
        Task<IEnumerable<Launcher>> GetGenericByCompanyAsync(int idcompany, bool allowDisabled = false);
        Task<Launcher> GetOneAsync(int id);
        Task DeleteAsync(int[] ids);
        Task<Launcher> AddAsync(Launcher launcher);
        Task<Launcher> UpdateAsync(Launcher model);
        /// <summary>
        /// Positions come as a list, so one call saves a whole reordering.
        /// </summary>
        Task UpdatePositionsAsync(List<LauncherPositionViewModel> launchersPositions);
        Task SetDefaultLauncherImageAsync(int launcherId);
    }
}
