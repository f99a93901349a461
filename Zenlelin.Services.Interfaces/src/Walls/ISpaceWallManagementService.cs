/*
 * Declares two asynchronous wall operations for a machine physical address: adjusting a monitor
 * with a MonitorAdjustmentViewModel and calibrating the wall with a WallCalibrationViewModel.
 */
using Zenlelin.Domain.Core.ViewModels.WallsViewModels.WallMonitorViewModels;
using Zenlelin.Domain.Core.ViewModels.WallsViewModels.WallViewModels;
using System.Threading.Tasks;

namespace Zenlelin.Services.Interfaces.Walls
{
    public interface ISpaceWallManagementService
    {
        Task AdjustMonitorAsync(string physicalAddress, MonitorAdjustmentViewModel monitorAdjustmentViewModel);
        Task CalibrateWallAsync(string physicalAddress, WallCalibrationViewModel wallCalibrationViewModel);
    }
}
