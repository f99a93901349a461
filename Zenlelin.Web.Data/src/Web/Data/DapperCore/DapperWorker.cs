/*
 * Runs SQL Server stored procedures through Dapper, opening a new connection from the stored
 * connection string for each call and disposing it when the call ends. The query methods map rows
 * to T, the exec methods discard results, and the single methods take the first row or the
 * default. The insert and update helpers build on DataSingleAsync<int>.
 */
using System.Data.SqlClient;
using Dapper;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Data;

namespace Zenlelin.Web.Data.DapperCore
{
	public class DapperWorker
	{
		public DapperWorker(string connectionString)
		{
			ConnectionString = connectionString;
		}

		public string ConnectionString { get; } 

		public async Task<IEnumerable<T>> DataQueryAsync<T>(string spName, object pars = null)
		{
			using (var Connection = new SqlConnection(ConnectionString))
			{
				return await Connection.QueryAsync<T>(spName, param: pars, commandType: CommandType.StoredProcedure);
			}
		}

		public IEnumerable<T> DataQuery<T>(string spName, object pars = null)
		{
            using SqlConnection Connection = new SqlConnection(ConnectionString);
            return Connection.Query<T>(spName, param: pars, commandType: CommandType.StoredProcedure);
		}

		public async Task DataExecAsync(string spName, object pars = null)
		{
			using (var Connection = new SqlConnection(ConnectionString))
			{
				await Connection.ExecuteAsync(sql: spName, param: pars, commandType: CommandType.StoredProcedure);
			}
		}


		public void DataExec(string spName, object pars = null)
		{
            using SqlConnection Connection = new SqlConnection(ConnectionString);
            Connection.Execute(sql: spName, param: pars, commandType: CommandType.StoredProcedure);
		}

		public async Task<T> DataSingleAsync<T>(string spName, object pars = null)
		{
			using (var Connection = new SqlConnection(ConnectionString))
			{
				// The properties of pars become procedure parameters by name, and null passes no
				// parameters.
				return await Connection.QueryFirstOrDefaultAsync<T>(sql: spName, param: pars, commandType: CommandType.StoredProcedure);
			}
		}

		public async Task<int> DataInsertAsync(string spName, object pars = null)
		{
			using (var Connection = new SqlConnection(ConnectionString))
			{
				// Returns the first column of the procedure's first row as an int, or 0 when the
				// procedure returns no rows.
				return await DataSingleAsync<int>(spName, pars);
			}
		}

		public async Task<bool> DataUpdateAsync(string spName, object pars = null)
		{
			using (var Connection = new SqlConnection(ConnectionString))
			{
				// True when the procedure yields 0, and also when it yields no row, because the
				// default int is 0; any other value, such as 1, gives false.
				return (await DataSingleAsync<int>(spName, pars)) == 0;
			}
		}

		public T DataSingle<T>(string spName, object pars = null)
		{
			using var Connection = new SqlConnection(ConnectionString);
			return Connection.QueryFirstOrDefault <T>(sql: spName, param: pars, commandType: CommandType.StoredProcedure);
		}

	}
}
