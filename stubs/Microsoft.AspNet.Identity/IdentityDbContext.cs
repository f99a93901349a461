// Stand-in for ASP.NET Identity's IdentityDbContext<TUser> (not served): an EF6 context that only has to
// compile and construct. The stand-in stores never open it; they read the connection string it was given.
using System.Data.Entity;

namespace Microsoft.AspNet.Identity.EntityFramework
{
    public class IdentityDbContext<TUser> : DbContext, IStoreConnectionSource
        where TUser : IdentityUser
    {
        private readonly string _nameOrConnectionString;

        public IdentityDbContext(string nameOrConnectionString)
            : this(nameOrConnectionString, true)
        {
        }

        public IdentityDbContext(string nameOrConnectionString, bool throwIfV1Schema)
            : base(string.IsNullOrEmpty(nameOrConnectionString) ? StoreConnection.DefaultName : nameOrConnectionString)
        {
            _nameOrConnectionString = nameOrConnectionString;
        }

        string IStoreConnectionSource.NameOrConnectionString => _nameOrConnectionString;

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);
            modelBuilder.Entity<IdentityUserRole>().HasKey(r => new { r.UserId, r.RoleId });
            modelBuilder.Entity<IdentityUserLogin>().HasKey(l => new { l.LoginProvider, l.ProviderKey, l.UserId });
        }
    }
}
