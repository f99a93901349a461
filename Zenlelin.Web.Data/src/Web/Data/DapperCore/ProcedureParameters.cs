using System.Collections.Concurrent;
using System.Data;
using System.Linq;
using Dapper;
using MySqlConnector;

namespace Zenlelin.Web.Data.DapperCore
{
    /// <summary>
    /// Dapper's DynamicParameters, which the data files name through the csproj alias. SQL Server
    /// let a caller leave out a procedure parameter that has a default; MySqlConnector refuses the
    /// call instead, and the repositories call one procedure with different parameter sets. So, for
    /// a stored procedure, every parameter it declares that the caller left out is sent as null,
    /// which the procedures read as "not filtering by this".
    /// </summary>
    public class ProcedureParameters : Dapper.DynamicParameters, SqlMapper.IDynamicParameters
    {
        private static readonly ConcurrentDictionary<string, string[]> DeclaredParameters = new ConcurrentDictionary<string, string[]>();

        void SqlMapper.IDynamicParameters.AddParameters(IDbCommand command, SqlMapper.Identity identity)
        {
            AddParameters(command, identity);
            if (command.CommandType != CommandType.StoredProcedure || !(command.Connection is MySqlConnection connection))
            {
                return;
            }

            var declared = DeclaredParameters.GetOrAdd(connection.DataSource + "/" + connection.Database + "/" + command.CommandText,
                key => ReadDeclaredParameters(connection, command.CommandText));
            foreach (var name in declared.Where(name => !command.Parameters.Contains(name)))
            {
                command.Parameters.Add(new MySqlParameter(name, null));
            }
        }

        private static string[] ReadDeclaredParameters(MySqlConnection connection, string procedureName)
        {
            // Dapper opens the connection after adding the parameters, so a closed one is copied to ask.
            using (var copy = connection.State == ConnectionState.Open ? null : connection.Clone())
            {
                copy?.Open();
                var command = new MySqlCommand(procedureName, copy ?? connection) { CommandType = CommandType.StoredProcedure };
                MySqlCommandBuilder.DeriveParameters(command);
                return command.Parameters.Select(parameter => parameter.ParameterName).ToArray();
            }
        }
    }
}
