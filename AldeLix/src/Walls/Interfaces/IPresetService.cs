using System.Threading.Tasks;
using Zenlelin.Common.Domain.Models.WallsModels;

namespace AldeLix.Walls.Interfaces
{
    /// <summary>
    /// Reads and applies the machine's wall preset: how its monitors are grouped into walls.
    /// </summary>
    public interface IPresetService
    {
        Preset GetCurrentPreset();

        void ApplyPreset(Preset preset);

        Task SetAdjustedMonitorsAsExtended();
    }
}
