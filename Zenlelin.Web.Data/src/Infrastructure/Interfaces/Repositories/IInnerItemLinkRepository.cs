using System.Threading.Tasks;
using Zenlelin.Domain.Core.Entities;

namespace Zenlelin.Infrastructure.Interfaces.Repositories
{
    public interface IInnerItemLinkRepository
    {
        Task AddAsync(InnerItemLink entity);
        /// <summary>
        /// Takes an array of ids, so one call can remove several links.
        /// </summary>
        Task DeleteAsync(int[] ids);
    }
}
