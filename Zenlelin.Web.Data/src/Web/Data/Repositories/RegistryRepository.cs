/*
 * Defines a registry repository with no state and a constructor that does nothing.
 */
using Zenlelin.Infrastructure.Interfaces.Repositories;

namespace Zenlelin.Web.Data.Repositories
{
    public class RegistryRepository : IRegistryRepository
    {
        public RegistryRepository()
        {
        }
    }
}
