/*
 * Passes relogin checks and forced relogins for a user id straight to the unit of work's user
 * repository, adding no logic of its own.
 */
using Zenlelin.Services.Interfaces;
using System;
using System.Threading.Tasks;
using log4net;
using Zenlelin.Infrastructure.Interfaces;
using Zenlelin.Services.Constants;

namespace Zenlelin.Services
{
    public class UserDapperService : IUserDapperService
    {
        private readonly IUnitOfWork _unitOfWork;
        private readonly ILog _log;

        public UserDapperService(IUnitOfWork userRepo, ILog log)
        {
            _unitOfWork = userRepo;
            _log = log;
        }

        /// <summary>
        /// The repository decides from the id and the given time whether a relogin is required.
        /// </summary>
        public bool CheckIfUserMustRelogin(string uid, DateTime dateTime)
        {
            return _unitOfWork.UserRepository.CheckUserForRelogin(uid, dateTime);
        }

        public async Task ForceUserRelogin(string uid)
        {
            await _unitOfWork.UserRepository.SetUserForceReloginAsync(uid);
        }
    }
}
