/*
 * Returns every company by reading them through the unit of work's companies repository and
 * copying the result into a list.
 */
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using log4net;
using Zenlelin.Infrastructure.Interfaces;

namespace Zenlelin.Services.Business
{
    public class CompanyService : ICompanyService
    {
        private readonly IUnitOfWork _unitOfWork;
        private readonly ILog _log;

        public CompanyService(IUnitOfWork unitOfWork, ILog log)
        {
            _unitOfWork = unitOfWork;
            _log = log;
        }

        public async Task<List<Company>> GetAllCompanies()
        {
            // ToList copies the repository result into a List, so callers get a collection they
            // can index and count.
            return (await _unitOfWork.CompaniesRepository.GetAllAsync()).ToList();
        }
    }
}
