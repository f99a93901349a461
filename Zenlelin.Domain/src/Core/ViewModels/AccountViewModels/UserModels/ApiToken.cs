using System;

namespace Zenlelin.Domain.Core.ViewModels.AccountViewModels.UserModels
{
    /// <summary>
    /// A stored API token of a user; only the hash of the token itself is kept.
    /// </summary>
    public class ApiToken
    {
        public int Id { get; set; }

        public string UserId { get; set; }

        public string Name { get; set; }

        public string ApiTokenHash { get; set; }

        public DateTime DateCreated { get; set; }
    }
}
