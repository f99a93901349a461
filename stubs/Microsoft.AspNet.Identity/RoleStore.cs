// Stand-in for ASP.NET Identity's EntityFramework RoleStore<TRole> (not served): reads the schema's `Role`
// table (Id, Name) through MySqlConnector and Dapper.
using System.Data.Entity;
using System.Linq;
using Dapper;

namespace Microsoft.AspNet.Identity.EntityFramework
{
    public class RoleStore<TRole>
        where TRole : IdentityRole
    {
        private readonly StoreConnection _connection;

        public RoleStore(DbContext context)
        {
            _connection = new StoreConnection(context);
        }

        public IQueryable<TRole> Roles => new StoreQueryable<TRole>(() =>
        {
            using (var connection = _connection.Open())
            {
                return connection.Query<TRole>("SELECT `Id`, `Name` FROM `Role`").ToList();
            }
        });
    }
}
