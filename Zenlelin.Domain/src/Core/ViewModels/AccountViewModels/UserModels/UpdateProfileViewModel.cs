namespace Zenlelin.Domain.Core.ViewModels.AccountViewModels.UserModels
{
    /// <summary>
    /// A user's own profile; a null TwoFactorEnabled counts as false.
    /// </summary>
    public class UpdateProfileViewModel
    {
        public string Id { get; set; }

        public string Email { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Language { get; set; }

        public bool? TwoFactorEnabled { get; set; }
    }
}
