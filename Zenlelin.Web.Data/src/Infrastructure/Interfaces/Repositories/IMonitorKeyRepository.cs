using System.Collections.Generic;
using System.Threading.Tasks;
using Zenlelin.Domain.Core.Common.MonitorKey;

namespace Zenlelin.Infrastructure.Interfaces.Repositories
{
    public interface IMonitorKeyRepository
    {
        /// <summary>
        /// withMonitor has no default, so every caller must choose it explicitly.
        /// </summary>
        Task<IEnumerable<MonitorKey>> GetCompanyAssignedMonitorKeysAsync(int companyId, bool withMonitor);
    }
}
