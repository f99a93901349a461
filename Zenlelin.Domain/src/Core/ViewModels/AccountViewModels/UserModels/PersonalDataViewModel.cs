namespace Zenlelin.Domain.Core.ViewModels.AccountViewModels.UserModels
{
    public class PersonalDataViewModel
    {
        public string Id { get; set; }

        public string Email { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Language { get; set; }

        /// <summary>
        /// A non-nullable int, so an unset company reads as zero.
        /// </summary>
        public int CompanyId { get; set; }
    }
}
