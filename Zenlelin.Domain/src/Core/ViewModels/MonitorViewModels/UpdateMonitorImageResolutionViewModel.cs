namespace Zenlelin.Domain.Core.ViewModels.MonitorViewModels
{
    /// <summary>
    /// The size of the snapshots one monitor sends.
    /// </summary>
    public class UpdateMonitorImageResolutionViewModel
    {
        public string MachinePhysicalAddress { get; set; }

        public string MonitorHandler { get; set; }

        public int ImageResolutionWidth { get; set; }

        public int ImageResolutionHeight { get; set; }
    }
}
