namespace AldeLix.Walls.Interfaces
{
    /// <summary>
    /// The preset service for OSBASE walls.
    /// </summary>
    public interface IUSBWallPresetService
    {
        /// <summary>
        /// Marks in the stored preset which of its monitors are connected now.
        /// </summary>
        void UpdateActivityStatusOfMonitors();
    }
}
