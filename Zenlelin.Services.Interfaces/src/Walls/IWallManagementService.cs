/*
 * Declares wall client control covering screen identification on and off, restart with
 * administrator rights, rights and readiness checks, and reset. Machine-side calls take a physical
 * address. The three NotifyUser calls instead take a user id and a boolean result.
 */
using System.Threading.Tasks;

namespace Zenlelin.Services.Interfaces.Walls
{
    public interface IWallManagementService
    {
        Task TurnOnScreensIdentificationAsync(string physicalAddress);
        Task TurnOffScreensIdentificationAsync(string physicalAddress);
        Task RestartClientWithAdministratorRightsAsync(string physicalAddress);
        Task NotifyUserIsRunningAsAdminAsync(string userId, bool isRunningAsAdmin);
        Task StartDesktopClientRightsRecognitionAsync(string physicalAddress);
        Task NotifyUserIsClientRestartedAsync(string userId, bool isRestarted);
        Task StartDesktopClientReadyForUsageValidationAsync(string physicalAddress);
        Task NotifyUserIsClientReadyToUsageAsync(string userId, bool isContentRunning);
        Task ResetAsync(string physicalAddress);
    }
}
