namespace Zenlelin.Domain.Core.ViewModels.AccountViewModels.UserModels
{
    /// <summary>
    /// Pairs the user id with the confirmation code for that user.
    /// </summary>
    public class ConfirmEmailViewModel
    {
        public string UserId { get; set; }

        public string Code { get; set; }
    }
}
