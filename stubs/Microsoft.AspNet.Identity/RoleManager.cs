// Stand-in for ASP.NET Identity's RoleManager<TRole> (not served): the roles of the stand-in role store.
using System.Linq;
using Microsoft.AspNet.Identity.EntityFramework;

namespace Microsoft.AspNet.Identity
{
    public class RoleManager<TRole>
        where TRole : IdentityRole
    {
        private readonly RoleStore<TRole> _store;

        public RoleManager(RoleStore<TRole> store)
        {
            _store = store;
        }

        public IQueryable<TRole> Roles => _store.Roles;
    }
}
