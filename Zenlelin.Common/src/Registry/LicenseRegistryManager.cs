/*
 * Keeps licensing data in one HKLM key per SoftwareTypes value and rebuilds it for callers. Dates,
 * counts, the license key, the feature list and the server version go through EncDec.Encrypt with
 * the shared licensing secret before SetValue, and through EncDec.Decrypt after GetValue, so
 * writers and readers must agree on that secret and flag. Names, product name, MAC addresses,
 * LicenseIssued, StartDate and ClientVersion are kept as plain text. SetLicense and
 * SetLicenseInfoToRegistry write the license, and the Get methods read LicenseInfo, dates, counts,
 * features and versions back from it. Most methods log exceptions and return null, an empty value
 * or a default object rather than throwing.
 */
using System;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;
using log4net;
using Zenlelin.Common.Encryption;
using Zenlelin.Common.Domain.Constants.Licensing;
using Zenlelin.Common.Domain.Enums.Licensing;
using Zenlelin.Common.Domain.Models.Licensing;

namespace Zenlelin.Common.Registry
{
    using Registry = Microsoft.Win32.Registry;

    /// <summary>
    /// Every value lives under HKLM "SOFTWARE\\RenmeMex" plus the SoftwareTypes name, so reads and
    /// writes need matching registry view and rights.
    /// </summary>
    public static class LicenseRegistryManager
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Opens the key read-only, so a missing key is not created. It returns the StartDate text,
        /// or null when the key or value is absent or an error was logged.
        /// </summary>
        public static string RegistryGetStartDate(SoftwareTypes softwareType)
        {
            try
            {
                using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\\\RenmeMex" + Enum.GetName(typeof(SoftwareTypes), softwareType)))
                {
                    // The name list is checked first because GetValue returns null for a missing
                    // name, and calling ToString on that would throw.
                    if (regKey != null && regKey.GetValueNames().ToList().Contains("StartDate"))
                    {
                        string startDateFromRegistry = regKey.GetValue("StartDate").ToString();

                        regKey.Close();

                        return startDateFromRegistry;
                    }

                    regKey.Close();
                }
            }
            catch (Exception e)
            {
                _logger.Error(e.Message);
            }

            return null;
        }


        /// <summary>
        /// Unlike RegistryGetStartDate, this opens the key with CreateSubKey, so a read creates an
        /// empty key when none exists and needs write access to HKLM. It returns the LicenseIssued
        /// text written by SetLicenseInfoToRegistry, or null.
        /// </summary>
        public static string RegistryGetIssuedDate(SoftwareTypes softwareType)
        {
            try
            {
                RegistryKey regKey = Registry.LocalMachine.CreateSubKey("SOFTWARE\\\\RenmeMex" + Enum.GetName(typeof(SoftwareTypes), softwareType));
                if (regKey != null && regKey.GetValueNames().ToList().Contains("LicenseIssued"))
                {
                    string startDateFromRegistry = regKey.GetValue("LicenseIssued").ToString();

                    regKey.Close();

                    return startDateFromRegistry;
                }

                regKey.Close();

                return null;
            }
            catch (Exception e)
            {
                _logger.Error(e.Message);

                return null;
            }
        }

        public static void RegistrySetStartDate(string startDate, SoftwareTypes softwareType)
        {
            try
            {
                using (RegistryKey regKey = Registry.LocalMachine.CreateSubKey("SOFTWARE\\\\RenmeMex" + Enum.GetName(typeof(SoftwareTypes), softwareType)))
                {

                    if (regKey != null)
                    {
                        // StartDate is written only when no value exists yet, so the first
                        // recorded start date is kept and later calls leave it alone.
                        if (regKey.GetValue("StartDate") == null)
                        {
                            regKey.SetValue("StartDate", startDate);
                        }

                        regKey.Close();
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error(e.Message);
            }
        }

        /// <summary>
        /// Stores the license key and a license-type suffix as one encrypted "key|suffix" string in
        /// LicenseKey. It then removes the stored previous support expiration date and previous
        /// server version.
        /// </summary>
        public static void SetLicense(string licenseKey, SoftwareTypes softwareType, LicenseTypes licenseType, string licenseExpires = null)
        {
            string licenseTypeConstValue = string.Empty;
            // Permanent, Yearly and any unlisted value get fixed strings, and unknown values reuse
            // the Permanent string. Temporary stores a day count instead.
            switch (licenseType)
            {
                case LicenseTypes.Permanent:
                    licenseTypeConstValue = "hOGR4gG2LsRT5F3YoBw0TQ==";
                    break;
                case LicenseTypes.Yearly:
                    licenseTypeConstValue = "DijN2ncwxk8=";
                    break;
                case LicenseTypes.Temporary:
                    DateTime expireDate;
                    var isDate = DateTime.TryParse(licenseExpires, out expireDate);

                    if (isDate)
                    {
                        // The day count is whole days from today to the expiry date: an expiry
                        // three days ahead gives "3" and a past date gives a negative number. A
                        // null or unparsable licenseExpires leaves the suffix empty, so the stored
                        // text ends in "|".
                        licenseTypeConstValue = (expireDate.Date - DateTime.Today).Days.ToString();
                    }
                    break;
                default:
                    licenseTypeConstValue = "hOGR4gG2LsRT5F3YoBw0TQ==";
                    break;
            }

            try
            {
                using (RegistryKey regKey = Registry.LocalMachine.CreateSubKey("SOFTWARE\\\\RenmeMex" + Enum.GetName(typeof(SoftwareTypes), softwareType)))
                {
                    if (regKey != null)
                    {
                        // The pair is encrypted as a single string. GetLicenseRegistryRecord
                        // decrypts it with the same secret and hands it back still joined by "|".
                        var licenseKeyValues = EncDec.Encrypt(licenseKey + "|" + licenseTypeConstValue, true,
                            LicensingConstants.EncDecRenmeMexSecretKey);

                        regKey.SetValue("LicenseKey", licenseKeyValues);

                        // Passing false means a value that is already absent does not throw, so a
                        // first license and a re-license both get through.
                        regKey.DeleteValue(LicensingConstants.PreviousSupportExpirationDateKeyValue, false);
                        regKey.DeleteValue(LicensingConstants.PreviousServerVersionKeyValue, false);

                        regKey.Close();
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error(e.Message);
            }
        }

        /// <summary>
        /// Returns the decrypted "key|suffix" text from SetLicense. A missing key gives an empty
        /// string, and a key without a LicenseKey value gives null.
        /// </summary>
        public static string GetLicenseRegistryRecord(SoftwareTypes softwareType)
        {
            string licenseKeyValues = string.Empty;

            try
            {
                using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\\\RenmeMex" + Enum.GetName(typeof(SoftwareTypes), softwareType)))
                {
                    if (regKey != null)
                    {
                        licenseKeyValues = regKey.GetValue("LicenseKey")?.ToString();

                        regKey.Close();
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error(e.Message);
            }

            // Decryption runs outside the try, so a value that fails to decrypt throws to the
            // caller rather than being logged.
            if (!string.IsNullOrEmpty(licenseKeyValues))
            {
                licenseKeyValues = EncDec.Decrypt(licenseKeyValues, true, LicensingConstants.EncDecRenmeMexSecretKey);
            }

            return licenseKeyValues;
        }

        /// <summary>
        /// Copies every license field from customerProperties into the key for softwareType. Dates,
        /// counts and features are encrypted, while names, product name, MAC addresses and the
        /// issue time are plain text. Errors are logged, and values written before the error stay
        /// in place.
        /// </summary>
        public static void SetLicenseInfoToRegistry(CustomerProperties customerProperties, SoftwareTypes softwareType)
        {
            LicenseInfo licenseInfo = new LicenseInfo();

            var softwareTypeEnumName = Enum.GetName(typeof(SoftwareTypes), softwareType);

            try
            {
                // Appending the enum value uses its ToString, which gives the same name as
                // Enum.GetName for defined values, so this targets the key the readers open.
                using (RegistryKey regKey = Registry.LocalMachine.CreateSubKey("SOFTWARE\\\\RenmeMex" + softwareType))
                {
                    if (regKey != null)
                    {
                        string expirationDateForReg = string.Empty;
                        string supportExpirationDateForReg = string.Empty;
                        string numberOfMonitorsForReg = string.Empty;
                        string numberOfMigrationsForReg = string.Empty;
                        string allowedFeaturesForReg = string.Empty;

                        // A missing date is stored as the literal text "null"; readers map that
                        // text to LicenseTypes.Permanent.
                        var expirationDateValue = customerProperties.ExpirationDate != null ? customerProperties.ExpirationDate.Value.ToString() : "null";
                        var supportExpirationDateValue = customerProperties.SupportExpirationDate != null ? customerProperties.SupportExpirationDate.Value.ToString() : "null";

                        expirationDateForReg = EncDec.Encrypt(expirationDateValue, true,
                            LicensingConstants.EncDecRenmeMexSecretKey);
                        supportExpirationDateForReg = EncDec.Encrypt(supportExpirationDateValue, true,
                            LicensingConstants.EncDecRenmeMexSecretKey);


                        // A positive count is stored one higher than supplied, and the new value
                        // is also written back into customerProperties, so the caller's object
                        // changes: NumberOfMonitors 5 is saved as an encrypted "6". A zero or
                        // negative count is stored as an empty string, which GetLicenseInfoData
                        // reads back as 0.
                        if (customerProperties.NumberOfMonitors > 0)
                        {
                            customerProperties.NumberOfMonitors = customerProperties.NumberOfMonitors + 1;

                            numberOfMonitorsForReg = EncDec.Encrypt(customerProperties.NumberOfMonitors.ToString(), true,
                                LicensingConstants.EncDecRenmeMexSecretKey);
                        }

                        if (customerProperties.NumberOfMigrations > 0)
                        {
                            customerProperties.NumberOfMigrations = customerProperties.NumberOfMigrations + 1;

                            numberOfMigrationsForReg = EncDec.Encrypt(customerProperties.NumberOfMigrations.ToString(), true,
                                LicensingConstants.EncDecRenmeMexSecretKey);
                        }


                        // A null ProductName falls back to LicensingConstants.AppName, the same
                        // name GetAppVersion looks for among installed programs.
                        var productNameValue = customerProperties.ProductName != null ? customerProperties.ProductName : LicensingConstants.AppName;

                        // Features are joined with "|" before encryption and
                        // GetAllowedFeaturesRegistryRecord splits on the same character. A feature
                        // name containing "|" therefore comes back as two entries, and an empty
                        // list is stored as an empty string.
                        if (customerProperties.AllowedFeatures != null && customerProperties.AllowedFeatures.Any())
                        {
                            allowedFeaturesForReg = EncDec.Encrypt(string.Join("|", customerProperties.AllowedFeatures), true,
                                LicensingConstants.EncDecRenmeMexSecretKey);
                        }

                        // RegistryKey.SetValue throws on a null value, so a null FirstName,
                        // LastName or MACAddresses ends the write at that point; the catch below
                        // logs it.
                        regKey.SetValue("FirstName", customerProperties.FirstName);
                        regKey.SetValue("LastName", customerProperties.LastName);
                        regKey.SetValue("NumberOfMonitors", numberOfMonitorsForReg);
                        regKey.SetValue("NumberOfMigrations", numberOfMigrationsForReg);
                        regKey.SetValue("ExpirationDate", expirationDateForReg);
                        regKey.SetValue("SupportExpirationDate", supportExpirationDateForReg);
                        regKey.SetValue("ProductName", productNameValue);
                        regKey.SetValue("MACAddresses", customerProperties.MACAddresses);
                        // SetValue stores the DateTime as text in the current culture, and
                        // GetLicenseInfoData parses it back with DateTime.TryParse.
                        regKey.SetValue("LicenseIssued", DateTime.Now);
                        regKey.SetValue("AllowedFeatures", allowedFeaturesForReg);

                        regKey.Close();
                    }
                    else
                    {
                        _logger.Error("The RenmeMex" + softwareTypeEnumName + " registry key not exist.");
                    }
                }

            }
            catch (Exception e)
            {
                _logger.Error(e.Message);
            }
        }

        /// <summary>
        /// Searches the installed-applications key in the registry view that matches the OS
        /// bitness. It returns the DisplayVersion of the first entry whose DisplayName contains
        /// AppName, ignoring case. A match with no version is logged and the scan goes on. With no
        /// match the result is an empty string, and it can be null when the last match had no
        /// version. It has no try/catch, so registry errors reach the caller.
        /// </summary>
        public static string GetAppVersion()
        {
            string appVersion = string.Empty;
            RegistryKey baseRegistryKey = null;
            RegistryKey installedAppsKey = null;

            if (Environment.Is64BitOperatingSystem)
            {
                baseRegistryKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                installedAppsKey = baseRegistryKey.OpenSubKey(LicensingConstants.InstalledApps64KeyValue);
            }
            else
            {
                baseRegistryKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                installedAppsKey = baseRegistryKey.OpenSubKey(LicensingConstants.InstalledApps32KeyValue);
            }

            if (installedAppsKey != null)
            {
                // Select is lazy, so each subkey is opened only when the loop reaches it, and no
                // more are opened once a version is returned.
                var appKeys = installedAppsKey.GetSubKeyNames().Select(keyName => installedAppsKey.OpenSubKey(keyName));

                foreach (var appKey in appKeys)
                {
                    string displayName = appKey.GetValue("DisplayName") as string;

                    // Both sides are lower-cased and compared with a substring test, so any
                    // display name that contains AppName counts as a match.
                    if (!string.IsNullOrEmpty(displayName) && displayName.ToLower().Contains(LicensingConstants.AppName.ToLower()))
                    {
                        appVersion = appKey.GetValue("DisplayVersion") as string;

                        if (!string.IsNullOrEmpty(appVersion))
                        {
                            baseRegistryKey?.Close();
                            installedAppsKey.Close();
                            return appVersion;
                        }
                        else
                        {
                            _logger.Error("The " + LicensingConstants.AppName + " version value not exist.");
                        }
                    }
                }
            }

            baseRegistryKey?.Close();
            installedAppsKey?.Close();
            return appVersion;
        }

        /// <summary>
        /// Reads the encrypted version from the Server key and decrypts it. With getPreviousVersion
        /// it reads the previous version instead, which SetLicense deletes. When nothing is stored,
        /// a current-version request falls back to GetAppVersion and a previous-version request
        /// returns null. CreateSubKey creates the Server key if it is absent.
        /// </summary>
        public static string GetServerVersion(bool getPreviousVersion = false)
        {
            string serverVersion = string.Empty;

            try
            {
                using (RegistryKey regKey = Registry.LocalMachine.CreateSubKey("SOFTWARE\\\\RenmeMex" + Enum.GetName(typeof(SoftwareTypes), SoftwareTypes.Server)))
                {
                    if (regKey != null)
                    {
                        // First attempt is to get the standarized version form the registry
                        serverVersion = regKey.GetValue(Zenlelin.Domain.Core.Constants.Common.RegistryConstants.ServerVersionRegistryValue)?.ToString();

                        // The previous-version read overwrites the current one rather than being
                        // tried after it, so with the flag set the current value is never
                        // returned.
                        if (getPreviousVersion)
                        {
                            serverVersion = regKey.GetValue(LicensingConstants.PreviousServerVersionKeyValue)?.ToString();
                        }

                        regKey.Close();
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error(e.Message);
            }

            // Decryption runs outside the try, so a stored value that fails to decrypt throws to
            // the caller.
            if (!string.IsNullOrEmpty(serverVersion))
            {
                serverVersion = EncDec.Decrypt(serverVersion, true, LicensingConstants.EncDecRenmeMexSecretKey);
            }

            if (string.IsNullOrEmpty(serverVersion))
            {
                if (getPreviousVersion)
                {
                    return null;
                }

                serverVersion = GetAppVersion();
            }

            return serverVersion;
        }

        /// <summary>
        /// Reads ClientVersion from the Client key as plain text, with no decryption unlike the
        /// server version. It falls back to GetAppVersion when the value is missing or empty, and
        /// CreateSubKey creates the Client key when absent.
        /// </summary>
        public static string GetClientVersion()
        {
            string clientVersion = string.Empty;

            try
            {
                using (RegistryKey regKey = Registry.LocalMachine.CreateSubKey("SOFTWARE\\\\RenmeMex" + Enum.GetName(typeof(SoftwareTypes), SoftwareTypes.Client)))
                {
                    if (regKey != null)
                    {
                        // First attempt is to get the standarized version form the registry
                        clientVersion = regKey.GetValue("ClientVersion")?.ToString();

                        regKey.Close();
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error(e.Message);
            }

            if (string.IsNullOrEmpty(clientVersion))
            {
                clientVersion = GetAppVersion();
            }

            return clientVersion;
        }

        /// <summary>
        /// Rebuilds a LicenseInfo from the values SetLicenseInfoToRegistry writes. A missing key or
        /// any error gives a default LicenseInfo. Because most fields are assigned only at the end,
        /// an error partway leaves them unset, except LicenseType, which is set while the dates are
        /// read.
        /// </summary>
        public static LicenseInfo GetLicenseInfoData(SoftwareTypes softwareType)
        {
            LicenseInfo licenseInfo = new LicenseInfo();

            try
            {
                using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\\\RenmeMex" + Enum.GetName(typeof(SoftwareTypes), softwareType)))
                {
                    if (regKey != null)
                    {
                        bool isUserGrantDateExpirationDate = false;
                        bool isUserGrantDateSupportExpirationDate = false;
                        bool isUserGrantDatePreviousSupportExpirationDate = false;
                        // The DateTime.Now seeds never survive, because TryParse always assigns
                        // its out value, even on failure. The matching flag decides whether a date
                        // is used.
                        DateTime grantedDateExpirationDate = DateTime.Now;
                        DateTime grantedDateSupportExpirationDate = DateTime.Now;
                        DateTime grantedDatePreviousSupportExpirationDate = DateTime.Now;

                        var expirationDateValue = regKey.GetValue("ExpirationDate")?.ToString();
                        var supportExpirationDateValue = regKey.GetValue("SupportExpirationDate")?.ToString();
                        var previousSupportExpirationDateValue = regKey.GetValue("PreviousSupportExpirationDate")?.ToString();

                        if (!string.IsNullOrEmpty(expirationDateValue))
                        {
                            var serverlicenseExpirationDate = EncDec.Decrypt(expirationDateValue, true, LicensingConstants.EncDecRenmeMexSecretKey);

                            // Each stored date overrides LicenseType, so the last one present
                            // decides. For example, an ExpirationDate of "null" plus a real
                            // PreviousSupportExpirationDate gives Temporary. Only the exact text
                            // "null" means Permanent, and with no date values LicenseType keeps
                            // its default.
                            licenseInfo.LicenseType = serverlicenseExpirationDate == "null" ? LicenseTypes.Permanent : LicenseTypes.Temporary;

                            // The text "null" does not parse, so a permanent license leaves
                            // ExpirationDate null.
                            isUserGrantDateExpirationDate = DateTime.TryParse(serverlicenseExpirationDate, out grantedDateExpirationDate);
                        }

                        if (!string.IsNullOrEmpty(supportExpirationDateValue))
                        {
                            var serverlicenseSupportExpirationDate = EncDec.Decrypt(supportExpirationDateValue, true,
                                LicensingConstants.EncDecRenmeMexSecretKey);

                            licenseInfo.LicenseType = serverlicenseSupportExpirationDate == "null" ? LicenseTypes.Permanent : LicenseTypes.Temporary;

                            isUserGrantDateSupportExpirationDate = DateTime.TryParse(serverlicenseSupportExpirationDate, out grantedDateSupportExpirationDate);
                        }

                        if (!string.IsNullOrEmpty(previousSupportExpirationDateValue))
                        {
                            var serverLicensePreviousSupportEpireDate = EncDec.Decrypt(previousSupportExpirationDateValue, true,
                                LicensingConstants.EncDecRenmeMexSecretKey);

                            licenseInfo.LicenseType = serverLicensePreviousSupportEpireDate == "null" ? LicenseTypes.Permanent : LicenseTypes.Temporary;

                            isUserGrantDatePreviousSupportExpirationDate = DateTime.TryParse(serverLicensePreviousSupportEpireDate, out grantedDatePreviousSupportExpirationDate);
                        }

                        var licenseIssuedValue = regKey.GetValue("LicenseIssued")?.ToString();
                        DateTime? grantedDateLicenseIssued = null;

                        if (DateTime.TryParse(licenseIssuedValue, out DateTime grantedDateLicense))
                        {
                            grantedDateLicenseIssued = grantedDateLicense;
                        }

                        // The string cast throws if the value has another registry type, and
                        // int.Parse throws on non-numeric decrypted text. Either one jumps to the
                        // catch and leaves the remaining fields unset. Counts come back as stored,
                        // already one above the CustomerProperties values that were written.
                        var serverNumberOfMonitors = (string)(regKey.GetValue("NumberOfMonitors") ?? string.Empty);
                        int userRegistryNumberOfMonitors = 0;

                        if (!string.IsNullOrEmpty(serverNumberOfMonitors))
                        {
                            userRegistryNumberOfMonitors = int.Parse(EncDec.Decrypt(serverNumberOfMonitors, true,
                                LicensingConstants.EncDecRenmeMexSecretKey));
                        }

                        var serverNumberOfMigrations = (string)(regKey.GetValue("NumberOfMigrations") ?? string.Empty);
                        int userRegistryNumberOfMigrations = 0;

                        if (!string.IsNullOrEmpty(serverNumberOfMigrations))
                        {
                            userRegistryNumberOfMigrations = int.Parse(EncDec.Decrypt(serverNumberOfMigrations, true,
                                LicensingConstants.EncDecRenmeMexSecretKey));
                        }


                        licenseInfo.FirstName = regKey.GetValue("FirstName")?.ToString();
                        licenseInfo.LastName = regKey.GetValue("LastName")?.ToString();
                        licenseInfo.NumberOfMonitors = userRegistryNumberOfMonitors;
                        licenseInfo.NumberOfMigrations = userRegistryNumberOfMigrations;
                        // The three expiration dates keep only their date part, while
                        // LicenseIssued keeps the time of day it was written with.
                        licenseInfo.ExpirationDate = isUserGrantDateExpirationDate ? grantedDateExpirationDate.Date : (DateTime?)null;
                        licenseInfo.SupportExpirationDate = isUserGrantDateSupportExpirationDate
                            ? grantedDateSupportExpirationDate.Date
                            : (DateTime?)null;
                        licenseInfo.PreviousSupportExpirationDate = isUserGrantDatePreviousSupportExpirationDate
                            ? grantedDatePreviousSupportExpirationDate.Date
                            : (DateTime?)null;
                        licenseInfo.LicenseIssued = grantedDateLicenseIssued;
                        // The null-conditional chain means a missing MACAddresses value gives a
                        // null array, not an empty one.
                        licenseInfo.MACAddresses = regKey.GetValue("MACAddresses")?.ToString()
                            .Split('|');
                        licenseInfo.ProductName = regKey.GetValue("ProductName")?.ToString();

                        regKey.Close();
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error(e.Message);
            }

            return licenseInfo;
        }

        /// <summary>
        /// Wraps the private reader so that a missing key, a registry error or a decryption failure
        /// is logged and becomes null.
        /// </summary>
        public static DateTime? GetLicenseExpirationDate(SoftwareTypes softwareType, LicenseExpirationTypes licenseExpirationType)
        {
            try
            {
                return GetLicenseExpirationDateFromRegistry(softwareType, licenseExpirationType);
            }
            catch (Exception e)
            {
                _logger.Error(e.Message);
            }

            return null;
        }

        /// <summary>
        /// True only for a version upgrade with no support end date, when the RenmeMexServer key does
        /// not hold the developer support value.
        /// </summary>
        public static bool IsFakeLicense(DateTime? supportEndDate, bool isVersionUpgrade)
        {
            return (supportEndDate == null && !IsUserDeveloper(SoftwareTypes.Server)) && isVersionUpgrade;
        }

        /// <summary>
        /// True only when the decrypted SupportExpirationDate equals
        /// LicensingConstants.DeveloperLicenseSupportExpiration. A missing key, a missing value or
        /// an error gives false.
        /// </summary>
        public static bool IsUserDeveloper(SoftwareTypes softwareType)
        {
            try
            {
                using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\\\RenmeMex" + Enum.GetName(typeof(SoftwareTypes), softwareType)))
                {
                    if (regKey != null)
                    {
                        var supportExpirationDateValue = regKey.GetValue("SupportExpirationDate")?.ToString();

                        if (!string.IsNullOrEmpty(supportExpirationDateValue))
                        {
                            var serverlicenseSupportExpirationDate = EncDec.Decrypt(supportExpirationDateValue, true,
                                LicensingConstants.EncDecRenmeMexSecretKey);

                            return serverlicenseSupportExpirationDate == LicensingConstants.DeveloperLicenseSupportExpiration;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error(e.Message);
            }

            return false;
        }

        /// <summary>
        /// Reads the Server key directly and returns the decrypted count, 6 when the count is
        /// unusable but a LicenseKey exists, or null otherwise. The key is opened writable even
        /// though nothing is written, so without write rights, or when the key is missing, the read
        /// ends in the catch and returns null.
        /// </summary>
        public static int? GetLicensedMonitorsCount()
        {
            int? licensedMonitroCount = null;

            try
            {
                RegistryKey regKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\\\RenmeMexServer", true);


                var licnseMonitorCountEncrypted = regKey.GetValue("NumberOfMonitors") as string;

                if (int.TryParse(EncDec.Decrypt(licnseMonitorCountEncrypted, true,
                    LicensingConstants.EncDecRenmeMexSecretKey), out int licnseMonitorCountDecryptedInt))
                {
                    licensedMonitroCount = licnseMonitorCountDecryptedInt;
                }

                var licenseKey = regKey.GetValue("LicenseKey") as string;

                // If monitor number is missing but licensekey exist return 6 monitors because its safe (after the setup is updated this should not happen anymore)
                if (licensedMonitroCount == null && !string.IsNullOrEmpty(licenseKey))
                {
                    licensedMonitroCount = 6;
                }

                regKey.Close();
            }
            catch (Exception e)
            {
                _logger.Error(e.Message);
            }

            return licensedMonitroCount;
        }

        /// <summary>
        /// Follows the same flow as GetLicensedMonitorsCount, but reads NumberOfMigrations and
        /// falls back to 5 when a LicenseKey exists.
        /// </summary>
        public static int? GetLicensedMigrationsCount()
        {
            int? licensedMigrationsCount = null;

            try
            {
                RegistryKey regKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\\\RenmeMexServer", true);


                var licnseMigrationsCountEncrypted = regKey.GetValue("NumberOfMigrations") as string;

                if (int.TryParse(EncDec.Decrypt(licnseMigrationsCountEncrypted, true,
                    LicensingConstants.EncDecRenmeMexSecretKey), out int licnseMigrationCountDecryptedInt))
                {
                    licensedMigrationsCount = licnseMigrationCountDecryptedInt;
                }

                var licenseKey = regKey.GetValue("LicenseKey") as string;

                // If migrations number is missing but licensekey exist return 5 migrations because its safe (after the setup is updated this should not happen anymore)
                if (licensedMigrationsCount == null && !string.IsNullOrEmpty(licenseKey))
                {
                    licensedMigrationsCount = 5;
                }

                regKey.Close();
            }
            catch (Exception e)
            {
                _logger.Error(e.Message);
            }

            return licensedMigrationsCount;
        }

        /// <summary>
        /// Returns the raw decrypted ExpirationDate text from the Server key, which is the word
        /// "null" for a permanent license. It gives null when the value or key is missing or
        /// reading fails, and unlike GetLicenseExpirationDate it does not parse a date.
        /// </summary>
        public static string GetExpirationDateRegistryRecord()
        {
            string licenseExpirationDate = null;

            try
            {
                RegistryKey regKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\\\RenmeMexServer", true);

                var expirationDateValue = regKey.GetValue("ExpirationDate") as string;

                if (!string.IsNullOrEmpty(expirationDateValue))
                {
                    licenseExpirationDate = EncDec.Decrypt(expirationDateValue, true,
                        LicensingConstants.EncDecRenmeMexSecretKey);
                }

                regKey.Close();
            }
            catch (Exception e)
            {
                _logger.Error(e.Message);
            }

            return licenseExpirationDate;
        }

        /// <summary>
        /// Returns the decrypted AllowedFeatures split on "|". A missing value, a missing key or a
        /// logged error all give an empty list.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<string> GetAllowedFeaturesRegistryRecord()
        {
            var enabledFeatures = new System.Collections.Generic.List<string>();

            try
            {
                using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\\\RenmeMexServer"))
                {
                    var allowedFeaturesValue = regKey.GetValue("AllowedFeatures") as string;

                    if (!string.IsNullOrEmpty(allowedFeaturesValue))
                    {
                        var decryptedFeatures = EncDec.Decrypt(allowedFeaturesValue, true, LicensingConstants.EncDecRenmeMexSecretKey);

                        enabledFeatures = decryptedFeatures.Split('|').ToList();
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error(e.Message);
            }

            return enabledFeatures;
        }

        /// <summary>
        /// Chooses one of the three date values by licenseExpirationType, decrypts it and returns
        /// its date part. An unlisted type, an absent value or text that does not parse, such as
        /// the "null" of a permanent license, gives null. It has no catch, so decryption and
        /// registry errors go to the caller.
        /// </summary>
        private static DateTime? GetLicenseExpirationDateFromRegistry(SoftwareTypes softwareType,
            LicenseExpirationTypes licenseExpirationType)
        {
            bool isLicenseDate;
            DateTime licenseExpirationDate = DateTime.Now;
            string licenseExpirationDateValue = null;

            using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\\\RenmeMex" + Enum.GetName(typeof(SoftwareTypes), softwareType)))
            {
                if (regKey != null)
                {
                    isLicenseDate = false;

                    switch (licenseExpirationType)
                    {
                        case LicenseExpirationTypes.ExpirationDate:

                            licenseExpirationDateValue = regKey.GetValue("ExpirationDate")?.ToString();

                            break;
                        case LicenseExpirationTypes.SupportExpirationDate:

                            licenseExpirationDateValue = regKey.GetValue("SupportExpirationDate")?.ToString();

                            break;
                        case LicenseExpirationTypes.PreviousSupportExpirationDate:

                            licenseExpirationDateValue = regKey.GetValue("PreviousSupportExpirationDate")?.ToString();

                            break;
                    }

                    if (!string.IsNullOrEmpty(licenseExpirationDateValue))
                    {
                        isLicenseDate = DateTime.TryParse(EncDec.Decrypt(licenseExpirationDateValue, true,
                            LicensingConstants.EncDecRenmeMexSecretKey), out licenseExpirationDate);
                    }

                    return isLicenseDate ? licenseExpirationDate.Date : (DateTime?)null;
                }
            }

            return null;
        }
    }
}
