namespace Zenlelin.Domain.Core.ViewModels.AccountViewModels.UserModels
{
    /// <summary>
    /// A null UserId means the current user changes their own password.
    /// </summary>
    public class ChangePasswordViewModel
    {
        public string UserId { get; set; }

        public string OldPassword { get; set; }

        public string NewPassword { get; set; }
    }
}
