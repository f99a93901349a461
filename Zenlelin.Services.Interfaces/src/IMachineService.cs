/*
 * Sets out machine operations keyed mostly by physical address. They cover sync data, active
 * machines by user or owner, category assignment, title, IP, agent version and physical address
 * updates, and user locations. They also push errors, info and local launcher data to web users,
 * stop playlists, toggle snapshot images for named groups, and ask for and send active windows.
 */
using Zenlelin.Domain.Core.RealtimeInteraction.Notifications;
using Zenlelin.Domain.Core.ViewModels.LauncherViewModels;
using Zenlelin.Domain.Core.ViewModels.MachineViewModels;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Common.Domain.Models.RealTimeInteraction;

using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zenlelin.Services.Interfaces
{
    public interface IMachineService
    {
        Task<MachineSynchPackage> GetSynchDataAsync(string physicalAddress);
        Task<List<Machine>> GetActiveMachinesByUserAsync(string userid);
        Task NotifyWebAboutMachineErrorOnDesktopAsync(string physicalAddress, ErrorReport errReport);
        Task UpdateMachineShowPrimaryFlagAsync(MachineShowPrimaryFlagViewModel model);
        /// <summary>
        /// The batch form takes a view model, while the single form below takes a machine address
        /// and a nullable category id, so null can be passed as the category.
        /// </summary>
        Task AssignDevicesToCategoryAsync(AssignDeviceToCategoryViewModel assignDeviceToCategoryModel);
        Task AssignDeviceToCategoryAsync(string machineAddress, int? categoryId);
        Task UpdateMachineTitleAsync(MachineTitleReportViewModel model);
        Task<List<Machine>> GetActiveMachinesByOwnerAsync();
        Task<List<Machine>> GetMachinesByUserAsync();
        Task NotifyWebLocalDataFetchedAsync(string id, List<LocalLauncherViewModel> data);
        Task NotifyWebAboutMonitorErrorOnDesktopAsync(string physicalAddress, string monitorHandler, ErrorReport errReport);
        Task SetUserLocationAsync(UpdateUserLocationViewModel model);
        Task<List<Machine>> GetUserLocationAsync(string userId);
        /// <summary>
        /// Returns strings, not machine entities, for the last user of the given machine.
        /// </summary>
        Task<IEnumerable<string>> GetLastMachineUserAsync(string physicalAddress);
        Task<string> GetLocationNameByPhysicalAddressAsync(string physicalAddress);
        Task NotifyWebUserWithInfoAsync(Notification notification);
        Task StopAllPlaylists(string physicalAddress);
        /// <summary>
        /// Takes both the old and the new physical address, since that address is the key the other
        /// methods find machines by.
        /// </summary>
        Task UpdatePhysicalAddressAsync(string oldPhysicalAddress, string newPhysicalAddress);
        Task UpdateIpAddressAsync(string physicalAddress, string ipAddress);
        Task UpdateAgentVersionAsync(string physicalAddress, string agentVersion);
        /// <summary>
        /// Takes group names and one flag that applies to all of them.
        /// </summary>
        Task ShowImageInSnapshotAsync(List<string> groupNames, bool isToShowImage);
        /// <summary>
        /// Returns a bare Task, while SendActiveWindows is synchronous and takes a
        /// MachineWindowsInfoViewModel.
        /// </summary>
        Task GetActiveWindowsAsync(string physicalAddress);
        void SendActiveWindows(MachineWindowsInfoViewModel machineWindowsInfo);
    }
}
