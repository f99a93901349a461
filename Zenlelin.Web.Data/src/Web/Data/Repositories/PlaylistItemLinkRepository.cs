using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using Zenlelin.Domain.Core.Common.Attributes;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Infrastructure.Interfaces.Repositories;
using Zenlelin.Web.Data.Helpers;
using Zenlelin.Web.Data.Repositories.Base;

namespace Zenlelin.Web.Data.Repositories
{
    public class PlaylistItemLinkRepository : GenericRepository<PlaylistItemLink>, IPlaylistItemLinkRepository
    {
        public PlaylistItemLinkRepository(string connectionString)
            : base(connectionString)
        {
        }

        /// <summary>
        /// Every PlaylistItemLink property without DatabaseIgnore is sent as a parameter named
        /// after it. An Id of 0 inserts, any other Id updates. The stored link comes back with the
        /// inner links it already has, so a caller can tell which of them to drop.
        /// </summary>
        public async Task<PlaylistItemLink> AddAsync(PlaylistItemLink entity)
        {
            var paramss = new DynamicParameters();
            var properties = typeof(PlaylistItemLink).GetProperties()
                .Where(propertyInfo => !propertyInfo.GetCustomAttributes(typeof(DatabaseIgnore), false).Any());

            foreach (var propertyInfo in properties)
            {
                paramss.Add("@" + propertyInfo.Name, propertyInfo.GetValue(entity, null), direction: ParameterDirection.Input);
            }

            using (var connection = new SqlConnection(DbManager.ConnectionString))
            {
                PlaylistItemLink storedLink = null;

                // One row per inner link; every row repeats the link.
                await connection.QueryAsync<PlaylistItemLink, InnerItemLink, PlaylistItemLink>(
                    "usp_Set_PlaylistItemLink",
                    (playlistItemLink, innerItemLink) =>
                    {
                        if (storedLink == null)
                        {
                            storedLink = playlistItemLink;
                        }

                        if (innerItemLink != null)
                        {
                            storedLink.InnerItemLinks.Add(innerItemLink);
                        }

                        return storedLink;
                    },
                    paramss,
                    splitOn: "Id",
                    commandType: CommandType.StoredProcedure);

                return storedLink;
            }
        }

        /// <summary>
        /// Removal of the links' inner links is left to the procedure.
        /// </summary>
        public async Task DeleteAsync(int[] ids)
        {
            var paramss = new DynamicParameters();
            paramss.Add("@Ids", ParametersPreprocess.JoinIds(ids));
            paramss.Add("@schema", DataConstants.DefaultSchema);
            paramss.Add("@table", "_PlaylistItemLinks");

            await DbManager.DataExecAsync("usp_Delete_Generic", paramss);
        }
    }
}
