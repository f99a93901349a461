namespace Zenlelin.Domain.Core.ViewModels.AccountViewModels.UserModels
{
    /// <summary>
    /// Identifies the user by e-mail and old password, since a user with an expired password is
    /// not signed in.
    /// </summary>
    public class ChangeExpiredPasswordViewModel
    {
        public string Email { get; set; }

        public string OldPassword { get; set; }

        public string NewPassword { get; set; }
    }
}
