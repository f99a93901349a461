/*
 * Names a company with an integer id; its Users list carries DatabaseIgnore and is null until
 * assigned.
 */
using System.Collections.Generic;

using Zenlelin.Domain.Core.Common.Attributes;

namespace Zenlelin.Domain.Core.Entities
{
    public class Company
    {
        public int Id { get; set; }

        public string Name { get; set; }

        [DatabaseIgnore]
        public virtual List<ApplicationUser> Users { get; set; }
    }
}
