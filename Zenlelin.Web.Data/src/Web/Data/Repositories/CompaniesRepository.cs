/*
 * Gives company reads on top of the generic repository. GetAllAsync passes the name
 * select_Companies to the inherited DbManager query and returns the resulting Company objects. The
 * connection string goes straight to the base class.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Threading.Tasks;
using AutoMapper;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.ViewModels;
using Zenlelin.Infrastructure.Interfaces.Repositories;
using Zenlelin.Web.Data.Repositories.Base;

namespace Zenlelin.Web.Data.Repositories
{
    public class CompaniesRepository : GenericRepository<Company>, ICompanyRepository
    {
        public CompaniesRepository(string connectionString)
            : base(connectionString)
        {
        }

        public async Task<IEnumerable<Company>> GetAllAsync()
        {
            return await DbManager.DataQueryAsync<Company>("select_Companies");
        }
    }
}
