namespace AldeLix.CommandPackageEntities
{
    /// <summary>
    /// A command for one of the agent's screens, named by ScreenId (the screen's monitor handler).
    /// </summary>
    public abstract class AbstractCommandPackage : ICommandPackage
    {
        public string NotifyIconTitle { get; set; }

        public string NotifyIconText { get; set; }

        public string ScreenId { get; set; }

        public abstract bool Action();
    }
}
