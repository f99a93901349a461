namespace Zenlelin.Domain.Core.ViewModels.AccountViewModels
{
    /// <summary>
    /// Sign-in input; Password holds the password as entered.
    /// </summary>
    public class UserCredentialsViewModel
    {
        public string Email { get; set; }

        public string Password { get; set; }
    }
}
