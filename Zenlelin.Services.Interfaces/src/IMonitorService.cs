/*
 * Sets out monitor operations. It assigns playlists to monitors, with or without starting
 * playback, and reads monitors by user, by machine and handler, as fullscreen, or as available to
 * a user. It updates start options, profile, title and image resolution, turns screen
 * identification on and off, registers a machine's new monitors, records the bounds agents report,
 * and sets or reads anonymous access. Monitor here is not System.Threading.Monitor, as only
 * System.Threading.Tasks is imported from that namespace.
 */
using Zenlelin.Domain.Core.Common.MonitorKey;
using Zenlelin.Domain.Core.ViewModels.MonitorViewModels;
using System.Collections.Generic;
using System.Threading.Tasks;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Common.Domain.Models.MonitorModels;

namespace Zenlelin.Services.Interfaces
{
    public interface IMonitorService
    {
        /// <summary>
        /// Both assignment calls take the same PluralAssignment; this one also plays the playlist,
        /// as its name states and the next one's does not.
        /// </summary>
        Task AssignPlaylistToMonitorsAndPlayAsync(PluralAssignment assignments);
        Task AssignPlaylistToMonitorsAsync(PluralAssignment assignments);
        /// <summary>
        /// isShortModel defaults to false.
        /// </summary>
        Task<List<Monitor>> GetActiveMonitorsByUserAsync(bool isShortModel = false);
        Task<IEnumerable<Monitor>> GetMonitorsByCurrentUserAsync();
        /// <summary>
        /// A monitor is identified by its machine's physical address together with its handler
        /// string.
        /// </summary>
        Task<Monitor> GetMonitorByHandlerAsync(string physicalAddress, string handler);
        Task UpdateMonitorStartOptionsAsync(List<UpdateMonitorStartOptionsViewModel> model);
        Task UpdateMonitorProfileAsync(UpdateMonitorProfileViewModel updateMonitorProfile);
        Task UpdateMonitorTitleAsync(UpdateMonitorTitleViewModel model);
        /// <summary>
        /// Takes the keys left unchecked, plus a flag for showing only the screen name.
        /// </summary>
        Task EnableIdentifyScreensAsync(MonitorKey[] uncheckedKeys, bool showScreenNameOnly);
        Task DisableIdentifyScreensAsync();
        Task RegisterNewMonitorsAsync(Machine machine);
        /// <summary>
        /// Records each screen's bounds as the agent reports them; 1 when every screen was known, otherwise 0.
        /// </summary>
        Task<int> AddActualMonitors(IEnumerable<AddActualMonitorsInput> input);
        /// <summary>
        /// The second flag defaults to true, so by default the resolution is decreased for screens
        /// other than the fullscreen one.
        /// </summary>
        Task ChangeImageResolutionAsync(UpdateMonitorImageResolutionViewModel model, bool isToDecreaseResolutionForScreensExceptFullScreen = true);
        Task ResetImageResolutionAsync(IEnumerable<ResetMonitorImageResolutionViewModel> models);
        /// <summary>
        /// isFromDashboard defaults to false.
        /// </summary>
        Task ConnectedToWebMonitorGroupAsync(List<string> machineAddresses, bool isFromDashboard = false);

        Task<IEnumerable<Monitor>> GetFullscreenAsync();
        Task<IEnumerable<Monitor>> GetAvailableUserMonitorsAsync(string userId);
        Task SetFullscreenParametersAsync(SetFullscreenParametersViewModel model);
        /// <summary>
        /// Setting anonymous access returns a bool, as does reading it by physical address and
        /// handler.
        /// </summary>
        Task<bool> SetAnonymousAsync(SetFullscreenAnonymousViewModel model);
        Task<bool> GetAnonymousAllowedAsync(string physicalAddress, string handler);
    }
}
