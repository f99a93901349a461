/*
 * Holds resolved license details: names, limits, license type, four optional dates, MAC addresses
 * and features. Nothing is preset, so the counts start at 0 and the sequences start null.
 */
using System.Collections.Generic;
using Zenlelin.Common.Domain.Enums.Licensing;
using System;

namespace Zenlelin.Common.Domain.Models.Licensing
{
    public class LicenseInfo
    {
        public string FirstName { get; set; }

        public string LastName { get; set; }

        public int NumberOfMonitors { get; set; }

        public int NumberOfMigrations { get; set; }

        public DateTime? ExpirationDate { get; set; }

        public DateTime? SupportExpirationDate { get; set; }

        public DateTime? PreviousSupportExpirationDate { get; set; }

        public DateTime? LicenseIssued { get; set; }

        /// <summary>
        /// A sequence rather than CustomerProperties' single string, so callers may enumerate the
        /// addresses directly.
        /// </summary>
        public IEnumerable<string> MACAddresses { get; set; }

        public string ProductName { get; set; }

        public LicenseTypes LicenseType { get; set; }

        public IEnumerable<string> AllowedFeatures { get; set; }
    }
}
