/*
 * Backs up and restores the rows of the database named by the "DefaultConnection" connection
 * string, and runs maintenance stored procedures on it. CreateSqlScriptAsync uses SQL Server
 * Management Objects to write the data of the user tables, not their schema, to a file as one
 * statement per line. ExecuteSqlScriptAsync reads such a file back and runs its statements in file
 * order inside one transaction. Most other methods open their own connection and call a named
 * stored procedure or read company ids.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Zenlelin.Domain.Core.Constants.Web;
using Zenlelin.Web.Data.DapperCore;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;
using Microsoft.SqlServer.Management.Sdk.Sfc;
using Zenlelin.Infrastructure.Interfaces.Repositories;

namespace Zenlelin.Web.Data.Repositories
{
    public class BackupsRepository : IBackupsRepository
    {
        /// <summary>
        /// Source of the connection string that each method uses to open its own SqlConnection.
        /// </summary>
        protected readonly DapperWorker DbManager;

        public BackupsRepository()
        {
            // If the "DefaultConnection" entry is missing, the indexer returns null and this line
            // throws.
            var connectionString = ConfigurationManager.ConnectionStrings["DefaultConnection"].ConnectionString;
            DbManager = new DapperWorker(connectionString);
        }
        
        public async Task CreateSqlScriptAsync(string path)
        {
            // The SMO calls are synchronous, so they run on a thread-pool thread to keep the
            // caller free.
            await Task.Run(() =>
            {
                using (var sqlConnection = new SqlConnection(DbManager.ConnectionString))
                {
                    // The SqlConnection is never opened; only the server name and database name
                    // parsed from its connection string are used.
                    var serverConnection = new ServerConnection(sqlConnection.DataSource);
                    var server = new Server(serverConnection);
                    var database = server.Databases[sqlConnection.Database];
                    // With data on and schema off, the output holds only row inserts, so the
                    // tables must already exist when the script is replayed.
                    var scripter = new Scripter(server) { Options = { ScriptData = true, ScriptSchema = false } };
                    //get all user tables except the version control table
                    var tables = database.Tables.Cast<Table>()
                        .Where(table => !table.IsSystemObject && table.Name != WebConstants.DatabaseVersionControlTableName)
                        .ToList();

                    IEnumerable<string> stringCollection = scripter.EnumScriptWithList(tables.Select(table => table.Urn).ToArray());
                    // One statement per line; ExecuteSqlScriptAsync splits on the same
                    // Environment.NewLine but joins a line that ends inside a quoted value with
                    // the next, so a value containing a line break stays within its statement.
                    var data = string.Join(Environment.NewLine, stringCollection);

                    // An existing file at the path is overwritten.
                    File.WriteAllText(path, data);
                    serverConnection.Disconnect();
                }
            });
        }

        public async Task ExecuteSqlScriptAsync(string pathToSqlScript)
        {
            // The whole script is loaded into memory before anything runs.
            var script = File.ReadAllText(pathToSqlScript);

            using (var sqlConnection = new SqlConnection(DbManager.ConnectionString))
            {
                // One command object is reused, and only its text changes per statement.
                var sqlCommand = new SqlCommand(string.Empty, sqlConnection);
                // Blank lines are dropped. Each remaining statement is executed on its own, in file
                // order, so rows must appear after the rows they reference. A statement with an odd
                // count of quotes so far has a value still open, so the next line belongs to it.
                var sqlCommands = new List<string>();
                foreach (var line in script.Split(new[] { Environment.NewLine }, StringSplitOptions.None))
                {
                    // Example: "VALUES ('a" has one quote, so the next line "b')" is appended,
                    // giving two quotes, and the statement is closed. A doubled quote inside a
                    // value adds two and leaves the count unchanged. A blank line inside an open
                    // value is also kept.
                    if (sqlCommands.Count > 0 && sqlCommands[sqlCommands.Count - 1].Count(c => c == '\'') % 2 == 1)
                    {
                        sqlCommands[sqlCommands.Count - 1] += Environment.NewLine + line;
                    }
                    else if (line.Length > 0)
                    {
                        sqlCommands.Add(line);
                    }
                }
                sqlConnection.Open();
                var transaction = sqlConnection.BeginTransaction();
                sqlCommand.Transaction = transaction;

                foreach (var command in sqlCommands)
                {
                    sqlCommand.CommandText = command;
                    // The statements run in one transaction that is committed only on success; a
                    // failure leaves it uncommitted and it is rolled back when the connection closes.
                    await sqlCommand.ExecuteNonQueryAsync();
                }

                // Reached only after every statement succeeds; an empty script commits an empty
                // transaction.
                transaction.Commit();
            }
        }

        public async Task DeleteDataFromAllTablesAsync()
        {
            await ExecuteStoredProcedureAsync("usp_Clear_All_Tables");
        }

        public async Task<IEnumerable<int>> GetAllCompaniesIdsAsync()
        {
            var companiesIds = new List<int>();

            using (var sqlConnection = new SqlConnection(DbManager.ConnectionString))
            {
                await sqlConnection.OpenAsync();
                // Reads the first column of each row returned by the procedure.
                var sqlDataReader = await new SqlCommand("usp_Select_Companies_Ids", sqlConnection) { CommandType = CommandType.StoredProcedure }.ExecuteReaderAsync();
                while (sqlDataReader.Read())
                {
                    // The cast throws if the column holds a null or a value that is not an int.
                    var companyId = (int)sqlDataReader[0];
                    companiesIds.Add(companyId);
                }
            }

            return companiesIds;
        }

        public async Task NormalizeDefaultLaunchersAsync(int companyId, string installPath)
        {
            const string defaultLauncherNormalizationProcedureName = "_internal_use_sp_DefaultLaunchersNormalization";

            using (var sqlConnection = new SqlConnection(DbManager.ConnectionString))
            {
                await sqlConnection.OpenAsync();

                var sqlCommand = new SqlCommand(defaultLauncherNormalizationProcedureName, sqlConnection) { CommandType = CommandType.StoredProcedure };
                // nameof gives the parameter name "@companyId".
                sqlCommand.Parameters.Add($"@{nameof(companyId)}", SqlDbType.VarChar).Value = companyId;
                sqlCommand.Parameters.Add("@InstallPath", SqlDbType.VarChar).Value = installPath;

                await sqlCommand.ExecuteNonQueryAsync();
            }
        }

        public async Task SetLaunchersPositionsAsync()
        {
            await ExecuteStoredProcedureAsync("usp_Set_LaunchersPositions");
        }

        public async Task NormalizeDatabaseRecords()
        {
            await ExecuteStoredProcedureAsync("normalize_Database");
        }

        public async Task SetActualUserRolesIntoDatabase()
        {
            await ExecuteStoredProcedureAsync("normalize_Database_Records");
        }

        public async Task<string> GetLastVersionWithoutDatabaseChangesAsync()
        {
            // Returns a single string value obtained through DbManager.
            return await DbManager.DataSingleAsync<string>("usp_Select_Last_Version_Without_Changes");
        }

        private async Task ExecuteStoredProcedureAsync(string procedureName)
        {
            using (var sqlConnection = new SqlConnection(DbManager.ConnectionString))
            {
                await sqlConnection.OpenAsync();
                // Used for procedures whose results are ignored; the reader is not read, and
                // disposing the connection closes it.
                await new SqlCommand(procedureName, sqlConnection) { CommandType = CommandType.StoredProcedure }.ExecuteReaderAsync();
            }
        }
    }
}
