using Zenlelin.Domain.Core.Enumerations;

namespace Zenlelin.Domain.Core.ViewModels.AccountViewModels.UserModels
{
    public class ChangeAccountStatusViewModel
    {
        /// <summary>
        /// The user's id as a string, not a numeric key.
        /// </summary>
        public string Id { get; set; }

        public AccountStatus AccountStatus { get; set; }
    }
}
