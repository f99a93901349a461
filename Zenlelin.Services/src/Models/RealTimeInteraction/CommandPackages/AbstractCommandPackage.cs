namespace Zenlelin.Models.RealTimeInteraction.CommandPackages
{
    /// <summary>
    /// What every command sent to the agent carries: the tray notification and the screen it targets.
    /// The agent reads it into its own command package of the same name and fields.
    /// </summary>
    public abstract class AbstractCommandPackage
    {
        public string NotifyIconTitle { get; set; }

        public string NotifyIconText { get; set; }

        public string ScreenId { get; set; }
    }
}
