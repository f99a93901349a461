/*
 * Sets out launcher management. Launchers are read by company (all, local or generic) or by
 * machine physical address, saved, deleted by id and repositioned. Features are read per launcher
 * and playlist item and saved one at a time. Launcher images are uploaded from the raw HTTP
 * request or reset to the default, and both calls return a string.
 */
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.ViewModels.LauncherViewModels;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Zenlelin.Services.Interfaces
{
    public interface ILauncherService
    {
        Task DeleteLauncher(int id);
        Task<List<Launcher>> GetAllLaunchersByCompanyAsync(int companyId);
        Task<List<Launcher>> GetAllLocalLaunchersByCompanyAsync(int companyId);
        Task<List<Launcher>> GetLocalByMachineAsync(string physicalAddress);
        Task<List<Launcher>> GetAllGenericLaunchersByCompanyAsync(int companyId);
        /// <summary>
        /// Returns a Launcher, so the caller gets the entity back after saving.
        /// </summary>
        Task<Launcher> SetLauncherAsync(Launcher target);
        /// <summary>
        /// Features are looked up by both the launcher id and a playlist item id.
        /// </summary>
        Task<List<LauncherFeature>> GetLauncherFeaturesByLauncherIdAsync(int launcherId, int playlistItemId);
        Task SetLauncherFeaturesAsync(LauncherFeature target);
        /// <summary>
        /// Takes the whole HttpRequestMessage, so reading the image out of the request is left to
        /// the implementation.
        /// </summary>
        Task<string> UploadLauncherImageAsync(HttpRequestMessage request);
        Task<string> SetDefaultLauncherImageAsync(int launcherId);
        Task UpdateLaunchersPositions(List<LauncherPositionViewModel> launchers);
    }
}
