/*
 * Contact details, activation key and version for a license request, with no limits, dates or
 * license type.
 */
using System;

namespace Zenlelin.Common.Domain.Models.Licensing
{
    public class LicenseRequest
    {
        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string CompanyName { get; set; }

        public string EmailAddress { get; set; }

        public string PhoneNumber { get; set; }

        public string ActivationKey { get; set; }

        public string Version { get; set; }
    }
}
