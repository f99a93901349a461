/*
 * Reads and writes launcher feature rows through two stored procedures using Dapper. Each public
 * method packs its arguments into named parameters and hands them, with a procedure name, to a
 * private helper. That helper opens its own SqlConnection from DbManager.ConnectionString for that
 * single call. No connection or other state is kept between calls, so the methods can be called in
 * any order.
 */
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Dapper;
using System.Data.SqlClient;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Infrastructure.Interfaces.Repositories;
using Zenlelin.Web.Data.Repositories.Base;

namespace Zenlelin.Web.Data.Repositories
{
    public class LauncherFeatureRepository : GenericRepository<LauncherFeature>, ILauncherFeaturesRepository
    {
        #region Constructors

        public LauncherFeatureRepository(string connectionString) : base(connectionString) { }

        /// <summary>
        /// Both ids are sent to the procedure, and the "@" names must match the procedure's
        /// parameter names exactly.
        /// </summary>
        public async Task<IEnumerable<LauncherFeature>> GetAllByLauncherId(int launcherId, int playlistItemId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@launcherId", launcherId);
            parameters.Add("@playlistItemId", playlistItemId);
            return await SelectLauncherFeaturesByLauncherId("usp_Select_Launcher_Features_by_LauncherId", parameters);
        }

        public async Task SetLauncherFeature(int launcherId, string featureKey, string featureValue, int playlistItemId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@launcherId", launcherId);
            parameters.Add("@featureValue", featureValue);
            parameters.Add("@featureKey", featureKey);
            parameters.Add("@playlistItemId", playlistItemId);

            await SetLauncherFeatureToLauncher("set_Launcher_Features", parameters);
        }

        #endregion

        #region Private Methods

        private async Task SetLauncherFeatureToLauncher(string spName, DynamicParameters parameters)
        {
            using (var Connection = new SqlConnection(DbManager.ConnectionString))
            {
                // ExecuteAsync runs the procedure without reading rows, and Dapper opens the
                // closed connection itself. The using block disposes the connection once the
                // awaited call ends.
                await Connection.ExecuteAsync(spName, parameters, commandType: CommandType.StoredProcedure);
            }
        }

        private async Task<IEnumerable<LauncherFeature>> SelectLauncherFeaturesByLauncherId(string spName, DynamicParameters parameters)
        {
            using (var Connection = new SqlConnection(DbManager.ConnectionString))
            {
                // Awaiting inside the using keeps the connection open until the query finishes.
                // Dapper's default buffered read loads every row before disposal, so the returned
                // sequence can still be enumerated after the connection closes.
                return await Connection.QueryAsync<LauncherFeature>(spName, parameters, commandType: CommandType.StoredProcedure);
            }
        }

        #endregion
    }
}
