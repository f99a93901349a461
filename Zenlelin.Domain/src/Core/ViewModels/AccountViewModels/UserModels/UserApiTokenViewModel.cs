using System;

namespace Zenlelin.Domain.Core.ViewModels.AccountViewModels.UserModels
{
    /// <summary>
    /// An API token as shown to its owner; ApiToken holds the plain token only right after it is
    /// created.
    /// </summary>
    public class UserApiTokenViewModel
    {
        public int Id { get; set; }

        public string UserId { get; set; }

        public string Name { get; set; }

        public DateTime DateCreated { get; set; }

        public string ApiToken { get; set; }
    }
}
