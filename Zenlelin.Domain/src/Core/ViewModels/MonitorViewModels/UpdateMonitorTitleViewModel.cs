namespace Zenlelin.Domain.Core.ViewModels.MonitorViewModels
{
    public class UpdateMonitorTitleViewModel
    {
        public string MachinePhysicalAddress { get; set; }

        public string MonitorHandler { get; set; }

        /// <summary>
        /// Title has no length limit here, unlike the playlist title.
        /// </summary>
        public string Title { get; set; }
    }
}
