/*
 * Declares a synchronous relogin check and an asynchronous forced relogin per user id.
 */
using System;
using System.Threading.Tasks;

namespace Zenlelin.Services.Interfaces
{
    public interface IUserDapperService
    {
        bool CheckIfUserMustRelogin(string uid, DateTime dateTime);
        Task ForceUserRelogin(string uid);
    }
}
