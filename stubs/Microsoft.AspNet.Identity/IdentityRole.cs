// Stand-in for ASP.NET Identity's EntityFramework role, user-claim and user-login types (not served):
// the shapes the project maps and reads.
using System;

namespace Microsoft.AspNet.Identity.EntityFramework
{
    public class IdentityRole
    {
        public IdentityRole()
        {
            Id = Guid.NewGuid().ToString();
        }

        public string Id { get; set; }

        public string Name { get; set; }
    }

    public class IdentityUserClaim
    {
        public int Id { get; set; }

        public string UserId { get; set; }

        public string ClaimType { get; set; }

        public string ClaimValue { get; set; }
    }

    public class IdentityUserLogin
    {
        public string LoginProvider { get; set; }

        public string ProviderKey { get; set; }

        public string UserId { get; set; }
    }
}
