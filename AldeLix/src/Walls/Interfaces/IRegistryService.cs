namespace AldeLix.Walls.Interfaces
{
    /// <summary>
    /// The registry settings of the display driver that builds the video walls (spacedesk or
    /// OSBASE); each driver's service adds its own members.
    /// </summary>
    public interface IRegistryService
    {
    }
}
