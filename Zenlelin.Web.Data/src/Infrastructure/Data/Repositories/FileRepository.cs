/*
 * Reads, adds and deletes file records through stored procedures run by the base class's
 * DbManager. The three read methods call one selection procedure and differ only in which of @Id,
 * @UserId and @Count carry a value; the rest are added with no value. Reads and the add both
 * return rows through selectFiles. Deletion goes to a generic delete procedure that is given the
 * schema and table to act on.
 */
using Dapper;
using Zenlelin.Domain.Entities;
using Zenlelin.Domain.Infrastructure.Repositories;
using Zenlelin.Infrastructure.Data.Repositories.Base;
using Zenlelin.Infrastructure.Repositories;
using Zenlelin.Web.Data;
using Zenlelin.Web.Data.Helpers;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;

namespace Zenlelin.Infrastructure.Data.Repositories
{
	public class FileRepository : GenericRepository<File>, IFileRepository
	{
		public FileRepository(string connectionString) : base(connectionString) { }

		/// <summary>
		/// Used by every read and by AddAsync; returns the named procedure's rows mapped to File.
		/// </summary>
		private async Task<IEnumerable<File>> selectFiles(string spName, DynamicParameters paramss)
		{
			using (SqlConnection Connection = new SqlConnection(DbManager.ConnectionString))
			{
				return await DbManager.DataSetAsync<File>(spName, paramss);
			}
		}

		public async Task<File> GetOneAsync(string guid)
		{
			var paramss = new DynamicParameters();
			paramss.Add("@Id", guid);
			// Parameters added without a value are sent as null, so of the three filters only @Id
			// is set here.
			paramss.Add("@UserId");
			paramss.Add("@Count");
			var data = await selectFiles("usp_Select_Files", paramss);
			// Null when the procedure returns no row for the guid.
			return data.FirstOrDefault();
		}

		public async Task<IEnumerable<File>> GetRecentFilesByUserAsync(int count, string userId)
		{
			var paramss = new DynamicParameters();
			paramss.Add("@Id");
			paramss.Add("@UserId", userId);
			paramss.Add("@Count", count);
			return await selectFiles("usp_Select_Files", paramss);
		}

		public async Task<IEnumerable<File>> GetFilesByUserAsync(string userId)
		{
			var paramss = new DynamicParameters();
			paramss.Add("@Id");
			paramss.Add("@UserId", userId);
			paramss.Add("@Count");
			return await selectFiles("usp_Select_Files", paramss);
		}

		public async Task<File> AddAsync(File entity)
		{
			var paramss = new DynamicParameters();
			paramss.Add("@Id", entity.Id);
			paramss.Add("@FileName", entity.FileName);
			paramss.Add("@IsActive", entity.IsActive);
			paramss.Add("@Title", entity.Title);
			paramss.Add("@Size", entity.Size);
			paramss.Add("@UserId", entity.UserId);
			paramss.Add("@Duration", entity.Duration);
			// The write procedure's returned rows are read back, so the caller gets the first row
			// it selects, or null if it selects none.
			var data = await selectFiles("usp_Set_File", paramss);
			return data.FirstOrDefault();
		}

		public async Task DeleteAsync(string[] guids)
		{
			var paramss = new DynamicParameters();
			paramss.Add("@schema", DataConstants.DefaultSchema);
			paramss.Add("@table", "_Files");
			// The guids are combined into a single value so that all of them go in one procedure
			// call.
			string ids = ParametersPreprocess.JoinIds(guids);
			paramss.Add("@Ids", ids);
			await DbManager.DataExecAsync("usp_Delete_Generic", paramss);
		}
	}
}
