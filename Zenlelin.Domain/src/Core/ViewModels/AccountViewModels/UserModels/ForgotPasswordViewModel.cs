namespace Zenlelin.Domain.Core.ViewModels.AccountViewModels.UserModels
{
    /// <summary>
    /// The e-mail alone is the whole input for a forgotten password.
    /// </summary>
    public class ForgotPasswordViewModel
    {
        public string Email { get; set; }
    }
}
