namespace Zenlelin.Infrastructure.Interfaces.Repositories
{
    /// <summary>
    /// Has no members: its repository holds nothing yet.
    /// </summary>
    public interface IRegistryRepository
    {
    }
}
