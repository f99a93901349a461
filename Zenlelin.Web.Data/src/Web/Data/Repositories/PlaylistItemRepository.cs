using System.Collections.Generic;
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
    public class PlaylistItemRepository : GenericRepository<PlaylistItem>, IPlaylistItemRepository
    {
        public PlaylistItemRepository(string connectionString)
            : base(connectionString)
        {
        }

        /// <summary>
        /// The item with its links, each link with its file and its inner links. Null when no item
        /// has this id.
        /// </summary>
        public async Task<PlaylistItem> GetOneAsync(int id)
        {
            var paramss = new DynamicParameters();
            paramss.Add("@Id", id);

            using (var connection = new SqlConnection(DbManager.ConnectionString))
            {
                PlaylistItem currentItem = null;

                // One row per link and inner link; every row repeats the item.
                await connection.QueryAsync<PlaylistItem, PlaylistItemLink, File, InnerItemLink, PlaylistItem>(
                    "usp_Select_PlaylistItem",
                    (playlistItem, playlistItemLink, file, innerItemLink) =>
                    {
                        if (currentItem == null)
                        {
                            currentItem = playlistItem;
                            currentItem.PlaylistItemLinks = new List<PlaylistItemLink>();
                        }

                        if (playlistItemLink != null)
                        {
                            var currentLink = currentItem.PlaylistItemLinks.FirstOrDefault(link => link.Id == playlistItemLink.Id);
                            if (currentLink == null)
                            {
                                playlistItemLink.File = file;
                                currentItem.PlaylistItemLinks.Add(currentLink = playlistItemLink);
                            }

                            if (innerItemLink != null)
                            {
                                currentLink.InnerItemLinks.Add(innerItemLink);
                            }
                        }

                        return currentItem;
                    },
                    paramss,
                    splitOn: "Id,Id,Id",
                    commandType: CommandType.StoredProcedure);

                return currentItem;
            }
        }

        /// <summary>
        /// Every PlaylistItem property without DatabaseIgnore is sent as a parameter named after
        /// it. An Id of 0 inserts, any other Id updates; the procedure returns the item's id.
        /// </summary>
        public async Task<int> AddAsync(PlaylistItem entity)
        {
            var paramss = new DynamicParameters();
            var properties = typeof(PlaylistItem).GetProperties()
                .Where(propertyInfo => !propertyInfo.GetCustomAttributes(typeof(DatabaseIgnore), false).Any());

            foreach (var propertyInfo in properties)
            {
                paramss.Add("@" + propertyInfo.Name, propertyInfo.GetValue(entity, null), direction: ParameterDirection.Input);
            }

            return await DbManager.DataInsertAsync("usp_Set_PlaylistItem", paramss);
        }

        /// <summary>
        /// Removal of the items' links and settings is left to the procedure.
        /// </summary>
        public async Task DeleteAsync(int[] ids)
        {
            var paramss = new DynamicParameters();
            paramss.Add("@Ids", ParametersPreprocess.JoinIds(ids));
            paramss.Add("@schema", DataConstants.DefaultSchema);
            paramss.Add("@table", "_PlaylistItems");

            await DbManager.DataExecAsync("usp_Delete_Generic", paramss);
        }
    }
}
