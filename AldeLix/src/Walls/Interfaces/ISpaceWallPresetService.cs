namespace AldeLix.Walls.Interfaces
{
    /// <summary>
    /// The preset service for spacedesk walls.
    /// </summary>
    public interface ISpaceWallPresetService
    {
        /// <summary>
        /// Marks in the stored preset which of its monitors are connected now.
        /// </summary>
        void UpdateActivityStatusOfMonitors();
    }
}
