namespace Zenlelin.Domain.Core.ViewModels.AccountViewModels.UserModels
{
    /// <summary>
    /// Turns two-factor sign-in on or off for the account with this Email.
    /// </summary>
    public class SetTwoFactorViewModel
    {
        public string Email { get; set; }

        public bool IsEnabled { get; set; }
    }
}
