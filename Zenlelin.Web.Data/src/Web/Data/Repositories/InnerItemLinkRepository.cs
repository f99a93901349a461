using System.Threading.Tasks;
using Dapper;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Infrastructure.Interfaces.Repositories;
using Zenlelin.Web.Data.Helpers;
using Zenlelin.Web.Data.Repositories.Base;

namespace Zenlelin.Web.Data.Repositories
{
    public class InnerItemLinkRepository : GenericRepository<InnerItemLink>, IInnerItemLinkRepository
    {
        public InnerItemLinkRepository(string connectionString)
            : base(connectionString)
        {
        }

        /// <summary>
        /// An Id of 0 inserts, any other Id updates.
        /// </summary>
        public async Task AddAsync(InnerItemLink entity)
        {
            var paramss = new DynamicParameters();
            paramss.Add("@Id", entity.Id);
            paramss.Add("@PlaylistItemLinkId", entity.PlaylistItemLinkId);
            paramss.Add("@Link", entity.Link);
            paramss.Add("@ZoomLevel", entity.ZoomLevel);

            // Nothing is returned and the entity is not changed, so after an insert its Id stays
            // as the caller set it.
            await DbManager.DataExecAsync("usp_Set_InnerItemLink", paramss);
        }

        public async Task DeleteAsync(int[] ids)
        {
            var paramss = new DynamicParameters();
            // Ids are joined into one string, and "_InnerItemLinks" must match the stored table
            // name.
            paramss.Add("@Ids", ParametersPreprocess.JoinIds(ids));
            paramss.Add("@schema", DataConstants.DefaultSchema);
            paramss.Add("@table", "_InnerItemLinks");

            await DbManager.DataExecAsync("usp_Delete_Generic", paramss);
        }
    }
}
