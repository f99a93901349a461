using System.Threading.Tasks;
using Dapper;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Infrastructure.Interfaces.Repositories;
using Zenlelin.Web.Data.Repositories.Base;

namespace Zenlelin.Web.Data.Repositories
{
    public class TimerConfigRepository : GenericRepository<TimerConfig>, ITimerConfigRepository
    {
        public TimerConfigRepository(string connectionString)
            : base(connectionString)
        {
        }

        /// <summary>
        /// An item has at most one timer, so the procedure replaces the item's timer if it has
        /// one.
        /// </summary>
        public async Task AddAsync(TimerConfig entity)
        {
            var paramss = new DynamicParameters();
            paramss.Add("@Id", entity.Id);
            paramss.Add("@PlaylistItemId", entity.PlaylistItemId);
            // The enum is sent as its underlying integer value.
            paramss.Add("@TimerType", entity.TimerType);
            paramss.Add("@TimerInterval", entity.TimerInterval);

            await DbManager.DataExecAsync("usp_Set_TimerConfig", paramss);
        }

        public async Task DeleteByPlaylistItemIdAsync(int playlistItemId)
        {
            var paramss = new DynamicParameters();
            paramss.Add("@PlaylistItemId", playlistItemId);

            await DbManager.DataExecAsync("usp_Delete_TimerConfig_By_PlaylistItemId", paramss);
        }
    }
}
