namespace Zenlelin.Services.Interfaces
{
    /// <summary>
    /// The USB wall transfer service; it has no members yet.
    /// </summary>
    public interface ITransferUSBWallService
    {
    }
}
