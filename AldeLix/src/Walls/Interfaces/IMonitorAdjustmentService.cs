using System.Threading;
using System.Threading.Tasks;
using Zenlelin.Common.Domain.Models.WallsModels;

namespace AldeLix.Walls.Interfaces
{
    /// <summary>
    /// Applies a monitor's picture settings (brightness, contrast, compression) in the driver.
    /// </summary>
    public interface IMonitorAdjustmentService
    {
        Task ApplyMonitorAdjustmentAsync(MonitorAdjustment monitorAdjustment, CancellationToken cancellationToken);
    }
}
