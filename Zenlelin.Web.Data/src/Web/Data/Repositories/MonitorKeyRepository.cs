using System.Collections.Generic;
using System.Threading.Tasks;
using Dapper;
using Zenlelin.Domain.Core.Common.MonitorKey;
using Zenlelin.Infrastructure.Interfaces.Repositories;
using Zenlelin.Web.Data.Repositories.Base;

namespace Zenlelin.Web.Data.Repositories
{
    public class MonitorKeyRepository : GenericRepository<MonitorKey>, IMonitorKeyRepository
    {
        public MonitorKeyRepository(string connectionString)
            : base(connectionString)
        {
        }

        /// <summary>
        /// Keys of the company's monitors that have a playlist assigned; withMonitor keeps only
        /// the keys whose monitor is still registered.
        /// </summary>
        public async Task<IEnumerable<MonitorKey>> GetCompanyAssignedMonitorKeysAsync(int companyId, bool withMonitor)
        {
            var paramss = new DynamicParameters();
            paramss.Add("@CompanyId", companyId);
            paramss.Add("@WithMonitor", withMonitor);

            return await DbManager.DataQueryAsync<MonitorKey>("usp_Select_Company_Assigned_MonitorKeys", paramss);
        }
    }
}
