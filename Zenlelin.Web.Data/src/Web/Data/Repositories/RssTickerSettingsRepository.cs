/*
 * Writes RSS ticker settings to the database through stored procedures. AddAsync turns the
 * entity's properties into parameters, and DeleteByPlaylistItemIdAsync passes a single playlist
 * item id. Both hand a procedure name and the parameters to a private helper that runs them
 * through DbManager's query call, and the rows it returns are ignored.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Dapper;
using Zenlelin.Domain.Core.Common.Attributes;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Infrastructure.Interfaces.Repositories;
using Zenlelin.Web.Data.Repositories.Base;
using System.Data.SqlClient;
using System;

namespace Zenlelin.Web.Data.Repositories
{
    public class RssTickerSettingsRepository : GenericRepository<RssTickerSettings>, IRssTickerSettingsRepository
    {
        public RssTickerSettingsRepository(string connectionString) : base(connectionString)
        {
        }

        public async Task AddAsync(RssTickerSettings entity)
        {
            // Reflection reads the public properties of RssTickerSettings, and any property with
            // the DatabaseIgnore attribute is left out of the call.
            var properties = typeof(RssTickerSettings).GetProperties()
                .Where(propertyInfo => !propertyInfo.GetCustomAttributes(typeof(DatabaseIgnore), false).Any());

            DynamicParameters parameters = new DynamicParameters();

            foreach (var propertyInfo in properties)
            {
                // Each parameter is named '@' plus the property name, so a property PlaylistItemId
                // becomes @PlaylistItemId with its current value.
                parameters.Add("@" + propertyInfo.Name, propertyInfo.GetValue(entity, null), direction: ParameterDirection.Input);
            }

            await ExecuteStoredProcedure("usp_Set_RssTickerSettings", parameters);
        }

        public async Task DeleteByPlaylistItemIdAsync(int playlistItemId)
        {
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("@PlaylistItemId", playlistItemId);

            await ExecuteStoredProcedure("usp_Delete_RssTickerSetting_By_PlaylistItemId", parameters);
        }


        private async Task<IEnumerable<RssTickerSettings>> ExecuteStoredProcedure(string spName, DynamicParameters paramss)
        {
            using (var connection = new SqlConnection(DbManager.ConnectionString))
            {
                return await DbManager.DataQueryAsync<RssTickerSettings>(spName, paramss);
            }
        }
    }
}
