namespace Zenlelin.Domain.Core.ViewModels.AccountViewModels.UserModels
{
    /// <summary>
    /// One role of one user, by role name.
    /// </summary>
    public class UserRoleViewModel
    {
        public string UserId { get; set; }

        public string RoleName { get; set; }
    }
}
