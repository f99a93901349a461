using Zenlelin.Web.Data.DapperCore;

namespace Zenlelin.Web.Data.Repositories.Base
{
    /// <summary>
    /// Base of the Dapper repositories: each gets its own worker on the connection string it is
    /// built with. T names the entity the repository serves.
    /// </summary>
    public abstract class GenericRepository<T>
        where T : class
    {
        protected readonly DapperWorker DbManager;

        protected GenericRepository(string connectionString)
        {
            DbManager = new DapperWorker(connectionString);
        }
    }
}
