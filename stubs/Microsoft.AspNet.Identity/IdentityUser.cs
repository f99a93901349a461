// Stand-in for ASP.NET Identity's EntityFramework user, role and user-role types (not served):
// the members the project calls, stored by the stand-in user store.
using System;
using System.Collections.Generic;

namespace Microsoft.AspNet.Identity.EntityFramework
{
    public class IdentityUser
    {
        public IdentityUser()
        {
            Id = Guid.NewGuid().ToString();
        }

        public string Id { get; set; }

        public string UserName { get; set; }

        public string Email { get; set; }

        public bool EmailConfirmed { get; set; }

        public string PasswordHash { get; set; }

        public string SecurityStamp { get; set; }

        public string PhoneNumber { get; set; }

        public bool PhoneNumberConfirmed { get; set; }

        public bool TwoFactorEnabled { get; set; }

        public DateTime? LockoutEndDateUtc { get; set; }

        public bool LockoutEnabled { get; set; }

        public int AccessFailedCount { get; set; }

        public virtual ICollection<IdentityUserRole> Roles { get; } = new List<IdentityUserRole>();
    }

    public class IdentityUserRole
    {
        public string UserId { get; set; }

        public string RoleId { get; set; }
    }
}
