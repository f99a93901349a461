namespace Zenlelin.Domain.Core.ViewModels.LauncherViewModels
{
    public class LauncherPositionViewModel
    {
        public int Id { get; set; }

        /// <summary>
        /// Position is an int with no range or uniqueness rule set here.
        /// </summary>
        public int Position { get; set; }
    }
}
