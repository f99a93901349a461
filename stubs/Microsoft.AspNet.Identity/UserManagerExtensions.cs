// Stand-in for ASP.NET Identity's UserManagerExtensions (not served): the synchronous forms the project
// calls, run off the caller's synchronization context.
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNet.Identity.EntityFramework;

namespace Microsoft.AspNet.Identity
{
    public static class UserManagerExtensions
    {
        public static IList<string> GetRoles<TUser>(this UserManager<TUser> manager, string userId)
            where TUser : IdentityUser
        {
            return Task.Run(() => manager.GetRolesAsync(userId)).GetAwaiter().GetResult();
        }

        public static IdentityResult AddToRoles<TUser>(this UserManager<TUser> manager, string userId, params string[] roles)
            where TUser : IdentityUser
        {
            return Task.Run(() => manager.AddToRolesAsync(userId, roles)).GetAwaiter().GetResult();
        }

        public static IdentityResult RemoveFromRoles<TUser>(this UserManager<TUser> manager, string userId, params string[] roles)
            where TUser : IdentityUser
        {
            return Task.Run(() => manager.RemoveFromRolesAsync(userId, roles)).GetAwaiter().GetResult();
        }
    }
}
