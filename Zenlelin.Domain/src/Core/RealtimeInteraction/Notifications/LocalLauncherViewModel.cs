namespace Zenlelin.Domain.Core.RealtimeInteraction.Notifications
{
    /// <summary>
    /// A launcher defined on the agent machine, found by its title and path.
    /// </summary>
    public class LocalLauncherViewModel
    {
        public string LauncherTitle { get; set; }
        public string Path { get; set; }
    }
}
