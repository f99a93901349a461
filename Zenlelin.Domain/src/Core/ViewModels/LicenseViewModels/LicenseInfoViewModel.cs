/*
 * Holds license details: the licensee's name, monitor and migration counts, issue and expiry
 * dates, MAC addresses and the product name.
 */
namespace Zenlelin.Domain.Core.ViewModels.LicenseViewModels
{
    using System;
    using System.Collections.Generic;

    public class LicenseInfoViewModel
    {        
        public string FirstName { get; set; }

        public string LastName { get; set; }

        public int NumberOfMonitors { get; set; }

        public int NumberOfMigrations { get; set; }

        /// <summary>
        /// The four dates are nullable, so null means the date is not set. No defaults are
        /// assigned.
        /// </summary>
        public DateTime? ExpirationDate { get; set; }

        public DateTime? SupportExpirationDate { get; set; }

        public DateTime? PreviousSupportExpirationDate { get; set; }

        public DateTime? LicenseIssued { get; set; }

        /// <summary>
        /// MACAddresses has no initializer and stays null until it is set.
        /// </summary>
        public IEnumerable<string> MACAddresses { get; set; }

        public string ProductName { get; set; }
    }
}
