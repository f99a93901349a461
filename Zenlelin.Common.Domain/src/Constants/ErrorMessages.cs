/*
 * Holds the user-facing error texts as static read-only strings that licensing and file code can
 * show or format. Most are fixed sentences, but some are composed once, when the type initializes.
 * Reading one of those composed fields first triggers LicensingConstants' own initializer, so
 * AppName is already set when it is read. Example: MACNotLicensed becomes "RenmeMex was not
 * licensed on this PC."
 */
using Zenlelin.Common.Domain.Constants.Licensing;

namespace Zenlelin.Common.Domain.Constants
{
    public static class ErrorMessages
    {
        public static readonly string LicenseActivationError = "License Activation Error.";

        /// <summary>
        /// Contains a {0} placeholder, so callers must pass it through string.Format with the
        /// directory path; shown as is, the braces appear literally.
        /// </summary>
        public static readonly string UnableToDeleteDirectory = "Unable to delete directory '{0}'.";

        public static readonly string ActivationFailed = "Activation failed.";

        public static readonly string InvalidLicenseFileError = "Invalid license file. The license can't be activated.";

        public static readonly string ResponseFailed = "The response was failed.";

        public static readonly string CannotGetLicense = "Cannot get information about this license.";

        public static readonly string CannotGetOrder = "Cannot get information about this order.";

        public static readonly string CannotGetCustomer = "Cannot get customer info.";

        public static readonly string ActivationFileNotFound = "Activation file was not found. License key is invalid.";

        public static readonly string CannotDeleteMACRecord = "Cannot delete MAC record.";

        public static readonly string CannotConnectToRemoteServer = $"Cannot connect to the activation server. Please use the offline activation procedure in order to activate your software license.";

        public static readonly string LicenseKeyMachineLimitReached = "The limit on the number of activated machines has been reached.";

        public static readonly string LicenseKeyNotFoud = "The license key was not found.";

        public static readonly string LicenseKeyNotActive = "The license key is not active.";

        public static readonly string LicenseKeyActivationLimitReached = "The limit on the number of activations has been reached.";

        public static readonly string UserIdInvalid = "The customer Id is invalid.";

        public static readonly string CurrentLicenseIsNotValidAnymore = "The current license is not valid anymore.";

        public static readonly string LicenseHasExpired = "License has expired and can’t be activated.";

        /// <summary>
        /// Interpolated once from LicensingConstants.AppName during type initialization; a later
        /// change to AppName would not update this text.
        /// </summary>
        public static readonly string MACNotLicensed = $"{LicensingConstants.AppName} was not licensed on this PC.";

        public static readonly string LicenseVersionNotExist = $"The current license don't have an information about version.";

        public static readonly string ZENLELINIversionNotExist = $"License request file don't consist of version value.";

        /// <summary>
        /// Like MACNotLicensed, embeds AppName at initialization, giving "Current license planned
        /// for another versions of RenmeMex."
        /// </summary>
        public static readonly string LicenseNotForCurrentVersion = $"Current license planned for another versions of {LicensingConstants.AppName}.";

        public static readonly string InvalidMacAddressLicenseFile = "The license key you’ve applied was generated for a different server.Please contact our licensing department";

    }
}
