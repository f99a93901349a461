namespace Zenlelin.Domain.Core.ViewModels.AccountViewModels.UserModels
{
    /// <summary>
    /// Code is the password reset token sent to the user by e-mail.
    /// </summary>
    public class ResetPasswordViewModel
    {
        public string Email { get; set; }

        public string Code { get; set; }

        public string Password { get; set; }
    }
}
