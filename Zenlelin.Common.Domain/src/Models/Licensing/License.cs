/*
 * Defines two licensing records. CustomerProperties gathers a customer's contact data, requested
 * limits, license type, dates, MAC addresses and allowed features. Its class name matches
 * LicensingConstants.LicenseRequestRoot. License mirrors the license manager's record, with most
 * fields nullable and the expiry dates kept as raw strings.
 */
using Zenlelin.Common.Domain.Enums.Licensing;
using System.Collections.Generic;
using System.ComponentModel;

namespace Zenlelin.Common.Domain.Models.Licensing
{
    /// <summary>
    /// Without assignment, a new instance has five monitors, zero migrations and a Yearly license
    /// type, because Yearly is enum value 0.
    /// </summary>
    public class CustomerProperties
    {
        public string Version { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string CompanyName { get; set; }

        public string EmailAddress { get; set; }

        public string PhoneNumber { get; set; }

        /// <summary>
        /// Defaults to 5, not 0, so code that never sets it still allows five monitors.
        /// </summary>
        public int NumberOfMonitors { get; set; } = 5;

        public int NumberOfMigrations { get; set; }

        public LicenseTypes LicenseType { get; set; }

        public System.DateTime? ExpirationDate { get; set; }

        public System.DateTime? SupportExpirationDate { get; set; }

        public string Description { get; set; }

        public string AmazonOrderId { get; set; }

        /// <summary>
        /// Holds all addresses in one string, whereas LicenseInfo keeps them as a sequence, so a
        /// conversion is needed between the two.
        /// </summary>
        public string MACAddresses { get; set; }

        public string ActivationKey { get; set; }

        public string ProductName { get; set; }

        public List<string> AllowedFeatures { get; set; }
    }

    /// <summary>
    /// Serializable only marks the type for runtime serializers; the DisplayName labels below do
    /// not set JSON names.
    /// </summary>
    [System.Serializable]
    public class License
    {
        [DisplayName("id")]
        public int Id { get; set; }

        [DisplayName("orderId")]
        public string OrderId { get; set; }

        [DisplayName("productId")]
        public int? ProductId { get; set; }

        [DisplayName("userId")]
        public string UserId { get; set; }

        [DisplayName("licenseKey")]
        public string LicenseKey { get; set; }

        /// <summary>
        /// Expiry values stay strings, while CreatedAt and UpdatedAt are DateTime, so callers must
        /// parse these two themselves.
        /// </summary>
        [DisplayName("expiresAt")]
        public string ExpiresAt { get; set; }

        [DisplayName("supportExpiresAt")]
        public string SupportExpiresAt { get; set; }

        [DisplayName("validFor")]
        public int? ValidFor { get; set; }

        [DisplayName("source")]
        public int? Source { get; set; }

        /// <summary>
        /// Kept as a raw nullable int; nothing here converts it to the LicenseStatus enum.
        /// </summary>
        [DisplayName("status")]
        public int? Status { get; set; }

        [DisplayName("timesActivated")]
        public int? TimesActivated { get; set; }

        [DisplayName("timesActivatedMax")]
        public int? TimesActivatedMax { get; set; }

        [DisplayName("createdAt")]
        public System.DateTime? CreatedAt { get; set; }

        [DisplayName("createdBy")]
        public int? CreatedBy { get; set; }

        [DisplayName("updatedAt")]
        public System.DateTime? UpdatedAt { get; set; }

        [DisplayName("updatedBy")]
        public int? UpdatedBy { get; set; }
    }
}
