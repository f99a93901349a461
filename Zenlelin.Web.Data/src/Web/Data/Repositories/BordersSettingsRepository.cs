/*
 * Saves and deletes borders settings through stored procedures. AddAsync turns every public
 * property of BordersSettings that lacks the DatabaseIgnore attribute into an input parameter of
 * the same name, so the procedure's parameters must match those property names. Both public
 * methods go through one private helper that runs the procedure via the inherited DbManager and
 * discard the rows it returns.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using System.Reflection;
using System.Threading.Tasks;
using Dapper;
using Zenlelin.Domain.Core.Common.Attributes;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Infrastructure.Interfaces.Repositories;
using Zenlelin.Web.Data.Repositories.Base;

namespace Zenlelin.Web.Data.Repositories
{
    public class BordersSettingsRepository : GenericRepository<BordersSettings>, IBordersSettingsRepository
    {
        public BordersSettingsRepository(string connectionString)
            : base(connectionString)
        { }

        public async Task AddAsync(BordersSettings entity)
        {
            var automapperParams = new DynamicParameters();

            // Passing false checks only attributes declared on each property itself, not ones
            // inherited from a base definition.
            var mappableProperties = typeof(BordersSettings).GetProperties().Where(propertyInfo =>
                    !propertyInfo.GetCustomAttributes(typeof(DatabaseIgnore), false).Any());

            foreach (var propertyInfo in mappableProperties)
            {
                // For a property named Width, this adds "@Width" with the entity's current value,
                // which may be null.
                automapperParams.Add($"@{propertyInfo.Name}", propertyInfo.GetValue(entity), direction: ParameterDirection.Input);
            }

            await ExecuteStoredProcedure("usp_Set_BordersSettings", automapperParams);
        }

        public async Task DeleteByPlaylistItemIdAsync(int playlistItemId)
        {
            var procedureParams = new DynamicParameters();
            // Only the playlist item id is sent, so the procedure chooses which settings rows to
            // delete.
            procedureParams.Add("@PlaylistItemId", playlistItemId);

            await ExecuteStoredProcedure("usp_Delete_BordersSetting_By_PlaylistItemId", procedureParams);
        }

        private async Task<IEnumerable<BordersSettings>> ExecuteStoredProcedure(string spName, DynamicParameters paramss)
        {
            using (new SqlConnection(DbManager.ConnectionString))
            {
                // Rows come back as BordersSettings objects; neither caller uses them.
                return await DbManager.DataQueryAsync<BordersSettings>(spName, paramss);
            }
        }
    }
}
