/*
 * Reads company rows through the base class's DbManager by calling one stored procedure and
 * mapping each returned row to a Company.
 */
using Dapper;
using Zenlelin.Domain.Entities;
using Zenlelin.Domain.Infrastructure.Repositories;
using Zenlelin.Infrastructure.Data.Repositories.Base;
using Zenlelin.Infrastructure.Repositories;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace Zenlelin.Infrastructure.Data.Repositories
{
	public class CompaniesRepository : GenericRepository<Company>, ICompanyRepository
	{
		public CompaniesRepository(string connectionString) : base(connectionString) { }

		public async Task<IEnumerable<Company>> GetAllAsync()
		{
			// Passing null makes the call with no parameters.
			return await DbManager.DataSetAsync<Company>("select_Companies", null);
		}

	}
}
