namespace Zenlelin.Domain.Core.RealtimeInteraction.Notifications
{
    /// <summary>
    /// The windows open on a machine, sent back to the user who asked for them; the preview info
    /// is passed on as the agent sent it.
    /// </summary>
    public class MachineWindowsInfoViewModel
    {
        public string UserId { get; set; }

        public object WindowsPreviewInfo { get; set; }
    }
}
