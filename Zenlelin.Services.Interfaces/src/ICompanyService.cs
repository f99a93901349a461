/*
 * Returns every company as an entity list, with no filter argument.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Zenlelin.Domain.Core.Entities;

namespace Zenlelin.Services.Interfaces
{
    public interface ICompanyService
    {
        Task<List<Company>> GetAllCompanies();
    }
}
