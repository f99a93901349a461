using System.Collections.Generic;
using System.Threading.Tasks;
using Zenlelin.Domain.Core.Entities;

namespace Zenlelin.Infrastructure.Interfaces.Repositories
{
    public interface ICompanyRepository
    {
        /// <summary>
        /// No paging or filter parameter is offered.
        /// </summary>
        Task<IEnumerable<Company>> GetAllAsync();
    }
}
