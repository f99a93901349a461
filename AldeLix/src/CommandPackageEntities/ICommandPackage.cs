namespace AldeLix.CommandPackageEntities
{
    /// <summary>
    /// A command the server sends over SignalR: its tray notification and what it does.
    /// </summary>
    public interface ICommandPackage
    {
        string NotifyIconTitle { get; set; }

        string NotifyIconText { get; set; }

        /// <summary>
        /// Carries the command out; false when it could not be started.
        /// </summary>
        bool Action();
    }
}
