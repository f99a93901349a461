namespace Zenlelin.Domain.Core.ViewModels.AccountViewModels.UserModels
{
    /// <summary>
    /// Password travels with Code, so both factors arrive in one request.
    /// </summary>
    public class ValidateTwoFactorAuthViewModel
    {
        public string Email { get; set; }

        public string Password { get; set; }

        public string Code { get; set; }
    }
}
