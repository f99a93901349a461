namespace Zenlelin.Domain.Core.RealtimeInteraction.Notifications
{
    /// <summary>
    /// A machine's new title, with the snapshot interval the agent uses.
    /// </summary>
    public class MachineTitleReportViewModel
    {
        public MachineTitleReportViewModel()
        {
        }

        public MachineTitleReportViewModel(string machinePhysicalAddress, string newTitle, int snapshotInterval)
        {
            MachinePhysicalAddress = machinePhysicalAddress;
            NewTitle = newTitle;
            SnapshotInterval = snapshotInterval;
        }

        public string MachinePhysicalAddress { get; set; }

        public string NewTitle { get; set; }

        public int SnapshotInterval { get; set; }
    }
}
