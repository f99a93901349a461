using Zenlelin.Domain.Common;
using System.Collections.Generic;

namespace Zenlelin.Domain.Entities
{
    /// <summary>
    /// A company, with users linked through their CompanyId.
    /// </summary>
    public class Company
    {
        public int Id { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// If this value is not provided, the DB read operator should set it. 
        /// (So don't override this statement).
        /// </summary>
        [DatabaseIgnore]
        public virtual List<ApplicationUser> Users { get; set; }
    }
}
