/*
 * Entity Framework context for the ASP.NET Identity tables plus companies. It renames the identity
 * tables, maps Company to "_Companies" and makes every user belong to exactly one company through
 * CompanyId. Both constructors turn lazy loading off, so navigation properties such as Roles and
 * Company stay unloaded unless a query includes them.
 */
using System.Data.Entity;
using Zenlelin.Domain.Core.Entities;
using Microsoft.AspNet.Identity.EntityFramework;

namespace Zenlelin.Web.Data
{
    public class ApplicationDbContext : IdentityDbContext<ApplicationUser>
    {
        public ApplicationDbContext()
            : base("DefaultConnection", throwIfV1Schema: false)
        {
            Configuration.LazyLoadingEnabled = false;
        }

        /// <summary>
        /// A null connection string is replaced by an empty string before it reaches the base
        /// constructor.
        /// </summary>
        public ApplicationDbContext(string connectionString)
            : base(connectionString ?? "")
        {
            Configuration.LazyLoadingEnabled = false;
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // The base call must run first: it builds the identity model that the table renames
            // and relationships below then adjust.
            base.OnModelCreating(modelBuilder);

            modelBuilder.Entity<ApplicationUser>().ToTable("User");
            modelBuilder.Entity<IdentityRole>().ToTable("Role");
            modelBuilder.Entity<IdentityUserRole>().ToTable("UserRole");
            modelBuilder.Entity<IdentityUserClaim>().ToTable("UserClaim");
            modelBuilder.Entity<IdentityUserLogin>().ToTable("UserLogin");
            modelBuilder.Entity<Company>().ToTable("_Companies");

            modelBuilder.Entity<ApplicationUser>()
                .HasMany(p => p.Roles)
                .WithRequired()
                .HasForeignKey(p => p.UserId);

            // The relationship is required, so saving a user needs a valid CompanyId.
            modelBuilder.Entity<ApplicationUser>()
                .HasRequired(p => p.Company)
                .WithMany(c => c.Users)
                .HasForeignKey(p => p.CompanyId);
        }
    }
}
