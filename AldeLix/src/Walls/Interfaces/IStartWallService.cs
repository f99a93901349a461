namespace AldeLix.Walls.Interfaces
{
    /// <summary>
    /// Prepares the wall driver when the agent starts.
    /// </summary>
    public interface IStartWallService
    {
        void OnStart();
    }
}
