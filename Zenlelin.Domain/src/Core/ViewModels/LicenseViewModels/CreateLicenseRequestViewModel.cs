/*
 * Carries the contact details and activation key that are submitted with a license request.
 */
namespace Zenlelin.Domain.Core.ViewModels.LicenseViewModels
{
    using System.ComponentModel;

    public class CreateLicenseRequestViewModel
    {
        /// <summary>
        /// Each DisplayName holds the camelCase form of its property name. It only takes effect
        /// where code reads these attributes.
        /// </summary>
        [DisplayName("firstName")]
        public string FirstName { get; set; }

        [DisplayName("lastName")]
        public string LastName { get; set; }

        [DisplayName("companyName")]
        public string CompanyName { get; set; }

        [DisplayName("emailAddress")]
        public string EmailAddress { get; set; }

        [DisplayName("phoneNumber")]
        public string PhoneNumber { get; set; }

        [DisplayName("activationKey")]
        public string ActivationKey { get; set; }
    }
}
