namespace Zenlelin.Models.SignalRCommunication.LocalDataModels
{
    /// <summary>
    /// A launcher defined on the agent machine, found by its title and path.
    /// </summary>
    public class LocalLauncher
    {
        public string LauncherTitle { get; set; }
        public string Path { get; set; }
    }
}
