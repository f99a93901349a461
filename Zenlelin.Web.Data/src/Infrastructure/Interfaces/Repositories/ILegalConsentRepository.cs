using System.Threading.Tasks;
using Zenlelin.Domain.Core.Entities;

namespace Zenlelin.Infrastructure.Interfaces.Repositories
{
    public interface ILegalConsentRepository
    {
        Task AddAsync(LegalConsent entity);
        /// <summary>
        /// No parameter is taken, so there is no per-user or per-company lookup.
        /// </summary>
        Task<LegalConsent> GetOneAsync();
    }
}
