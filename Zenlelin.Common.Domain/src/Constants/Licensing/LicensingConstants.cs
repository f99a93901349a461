/*
 * Gathers licensing settings in one static class: encoded license type values, a local folder for
 * license files, API credential pairs for a stage and a live host, relative API routes, license
 * file names, registry paths and date key names, and numeric limits. Routes have no leading slash,
 * so they are meant to be joined to one of the two host values. Most fields are static readonly
 * and are read at run time; the two const values are copied into calling assemblies at compile
 * time.
 */
using System;

namespace Zenlelin.Common.Domain.Constants.Licensing
{
    public static class LicensingConstants
    {
        /// <summary>
        /// As a const, this value is compiled into every assembly that reads it, so changing it
        /// requires rebuilding those callers too.
        /// </summary>
        public const string PermanentRenmemexLicenseTypeValue = "hOGR4gG2LsRT5F3YoBw0TQ==";

        public const string YearlyRenmemexLicenseTypeValue = "DijN2ncwxk8=";

        /// <summary>
        /// MACResponse.ProductName compares against the same text as a literal rather than through
        /// this field, so a change here would not reach it.
        /// </summary>
        public const string NULLString = "NULL";

        /// <summary>
        /// Computed once at type initialization from the machine-wide application data folder with
        /// a subfolder appended, so the result varies by machine.
        /// </summary>
        public static readonly string licenseFileDirectory = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
                + "\\Bravavan Technologies";

        public static readonly string lmfwcApiLoginStageKey = "YOUR_LMFWC_STAGE_CONSUMER_KEY";

        public static readonly string lmfwcApiPasswordStageKey = "YOUR_LMFWC_STAGE_CONSUMER_SECRET";

        public static readonly string WooCommerceApiLoginStageKey = "YOUR_WOOCOMMERCE_STAGE_CONSUMER_KEY";

        public static readonly string WooCommerceApiPasswordStageKey = "YOUR_WOOCOMMERCE_STAGE_CONSUMER_SECRET";

        public static readonly string lmfwcApiLoginLiveKey = "YOUR_LMFWC_LIVE_CONSUMER_KEY";

        public static readonly string lmfwcApiPasswordLiveKey = "YOUR_LMFWC_LIVE_CONSUMER_SECRET";

        public static readonly string WooCommerceApiLoginLiveKey = "YOUR_WOOCOMMERCE_LIVE_CONSUMER_KEY";

        public static readonly string WooCommerceApiPasswordLiveKey = "YOUR_WOOCOMMERCE_LIVE_CONSUMER_SECRET";

        public static readonly string EncDecRenmeMexSecretKey = "YOUR_LICENSE_ENCRYPTION_KEY";

        public static readonly string EncDecWallSecretKey = "YOUR_WALL_ENCRYPTION_KEY";

        public static readonly string LicenseRequestRoot = "CustomerProperties";

        public static readonly string LicenseRequestMACAddressesElement = "MACAddresses";

        /// <summary>
        /// Lower-case "null", unlike the upper-case NULLString, so the two are not interchangeable
        /// in string comparisons.
        /// </summary>
        public static readonly string DeveloperLicenseSupportExpiration = "null";

        public static readonly string RenmeMexWebSiteStageHost = "dev.product-site.example";

        /// <summary>
        /// Holds the same text as CommonConstants.RenmeMexWebSiteHost but is a separate field;
        /// changing one leaves the other as it was.
        /// </summary>
        public static readonly string RenmeMexWebSiteLiveHost = "product-site.example";

        public static readonly string LicenseManagerAPILicensesRoute = "wp-json/lmfwc/v2/licenses";

        public static readonly string LicenseManagerAPIActivateLicenseRoute = "wp-json/lmfwc/v2/licenses/activate";

        public static readonly string LicenseManagerAPIGetLicenseMACsRoute = "wp-json/lmfwc/v2/licenses/get_meta";

        public static readonly string LicenseManagerAPIAddLicenseMACsRoute = "wp-json/lmfwc/v2/licenses/add_meta";

        public static readonly string LicenseManagerAPIDeleteLicenseMACsRoute = "wp-json/lmfwc/v2/licenses/delete_meta";

        public static readonly string LicenseManagerAPICustomersRoute = "wp-json/wc/v2/customers";

        public static readonly string LicenseManagerAPIOrdersRoute = "wp-json/wc/v3/orders";

        public static readonly string LicenseManagerAPIFirstVersionRoute = "wp-json/wc/v1";

        public static readonly string LicenseManagerAPIGetDisplaysRoute = "wp-json/lmfwc/v2/licenses/get_display";

        public static readonly string RenmemexActivationTempFolderName = "RenmeMexActivation";

        public static readonly string RenmemexActivationLicFileName = "renmemex.lic";

        public static readonly string RenmemexActivationOlicFileName = "renmemex.olic";

        public static readonly string RenmemexLicenseRequestFileName = "License request";

        public static readonly string InstalledApps32KeyValue = "SOFTWARE\\\\Microsoft\\\\Windows\\\\CurrentVersion\\\\Uninstall";

        public static readonly string InstalledApps64KeyValue = "SOFTWARE\\\\WOW6432Node\\\\Microsoft\\\\Windows\\\\CurrentVersion\\\\Uninstall";

        /// <summary>
        /// These three key names are spelled exactly like the three LicenseExpirationTypes members,
        /// so an enum value's name matches its key.
        /// </summary>
        public static readonly string ExpirationDateKeyValue = "ExpirationDate";

        public static readonly string SupportExpirationDateKeyValue = "SupportExpirationDate";

        public static readonly string PreviousSupportExpirationDateKeyValue = "PreviousSupportExpirationDate";

        public static readonly string PreviousServerVersionKeyValue = "PreviousServerVersion";

        public static readonly string AppName = "RenmeMex";

        /// <summary>
        /// Integer limits; with this value of 3, a fourth MAC address would exceed the cap wherever
        /// the cap is checked.
        /// </summary>
        public static readonly int MaxActivatedMACs = 3;

        public static readonly int MinimalAllowedNumberOfMonitors = 1;

        public static readonly int UpdatedVersionLicenseExpirationDays = 15;

        /// <summary>
        /// Declared as double, which suits DateTime.AddDays, so a 30-day span can be added without
        /// a cast.
        /// </summary>
        public static readonly double EvaluationPeriod = 30;

        /// <summary>
        /// The message box the agent shows when the server refuses it for an expired licence.
        /// </summary>
        public static readonly string LicenseExpiredMessageCaption = "License expired";

        /// <summary>
        /// Paired with LicenseExpiredMessageCaption as the body of the same message box.
        /// </summary>
        public static readonly string LicenseExpiredMessageText = "The license has expired. Please contact your administrator to renew it.";
    }

}
