using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zenlelin.Infrastructure.Interfaces.Repositories
{
    public interface IBackupsRepository
    {
        Task CreateSqlScriptAsync(string path);
        Task ExecuteSqlScriptAsync(string pathToSqlScript);
        Task DeleteDataFromAllTablesAsync();
        Task<IEnumerable<int>> GetAllCompaniesIdsAsync();
        Task NormalizeDefaultLaunchersAsync(int companyId, string installPath);
        Task SetLaunchersPositionsAsync();
        /// <summary>
        /// These two return Task like the rest, though their names lack the Async suffix.
        /// </summary>
        Task NormalizeDatabaseRecords();
        Task SetActualUserRolesIntoDatabase();
        Task<string> GetLastVersionWithoutDatabaseChangesAsync();
    }
}
