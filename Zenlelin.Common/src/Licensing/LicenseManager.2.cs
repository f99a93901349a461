/*
 * Keeps each software type's licensing state in the registry and checks it. An encrypted
 * evaluation start date drives the trial countdown, and the last field of a pipe-separated license
 * record decides whether the product counts as licensed. Activation runs Activate, then
 * InitLicense, then the MAC and version validators, then LicenseRegistryManager.SetLicense, and
 * finally IsLicensed, which reads back the record just written. Other methods query a remote
 * license API for MAC and customer data, or move support-expiration values between current and
 * previous registry slots during installs and rollbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Xml.Linq;
using log4net;
using Microsoft.Win32;

using Zenlelin.Common.Domain.Enums.Licensing;
using Zenlelin.Common.Domain.Models.Licensing;
using Zenlelin.Common.Encryption;
using Zenlelin.Common.Helpers;
using Zenlelin.Common.Registry;

using Zenlelin.Common.Domain.Constants;
using Zenlelin.Common.Domain.Constants.Licensing;

namespace Zenlelin.Common.Licensing
{
    public class LicenseManager
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Returns the days left in the trial, or null when no start date is stored, the date
        /// cannot be decrypted or parsed, or the period is over. Example: with an EvaluationPeriod
        /// of 30 and a start on the 1st, the end is the 31st. On the 25th the result is 6, and on
        /// the 31st the comparison fails and null comes back.
        /// </summary>
        public static int? GetEvaluationDaysLeft(SoftwareTypes softwareType, 
            string secretKey, 
            bool dateFromWeb = true)
        {
            int? result = null;
            string encryptedData = LicenseRegistryManager.RegistryGetStartDate(softwareType);
            if (!string.IsNullOrEmpty(encryptedData))
            {
                try
                {
                    // The date is decrypted with hashing on, matching how SetCurrentDate stores
                    // it. A decryption failure is caught below and leaves the result null.
                    encryptedData = EncDec.Decrypt(encryptedData, true, secretKey);

                    DateTime dateData;
                    // Parsing uses the current culture, as does the ToString in SetCurrentDate, so
                    // the stored text round-trips under the same culture settings.
                    if (DateTime.TryParse(encryptedData, out dateData))
                    {
                        var currentDate = DateTime.Now;
                        dateData = dateData.AddDays(LicensingConstants.EvaluationPeriod);
                        // Only whole dates are compared, so the time of day never changes the
                        // count.
                        if (currentDate.Date.CompareTo(dateData.Date) < 0) 
                        {
                            var remainingDays = (int)(dateData.Date - currentDate.Date).TotalDays;
                            if (remainingDays > 0)
                            {
                                result = remainingDays;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex.Message, ex);
                }
            }
            return result;
        }

        /// <summary>
        /// Takes the last pipe-separated field of the registry record and treats the product as
        /// licensed when that field equals either fixed string or parses as an int. A null or empty
        /// record, or any other value, gives false. Example: "KEY|42" yields "42", which parses, so
        /// the result is true.
        /// </summary>
        public static bool IsLicensed(SoftwareTypes softwareType, string secretKey)
        {
            bool result = false;
            string licenseRecord = LicenseRegistryManager.GetLicenseRegistryRecord(softwareType);
            var licenseValue = licenseRecord?.Split('|')?.LastOrDefault();
            if (!string.IsNullOrEmpty(licenseValue))
            {
                try
                {
                    switch (licenseValue)
                    {
                        case "hOGR4gG2LsRT5F3YoBw0TQ==":
                            result = true;
                            break;
                        case "DijN2ncwxk8=":
                            result = true;
                            break;
                        default:
                            int licenseNum;
                            if (int.TryParse(licenseValue, out licenseNum))
                            {
                                result = true;
                            }
                            break;
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex.Message, ex);
                }
            }
            return result;
        }

        /// <summary>
        /// This is a lifted comparison: when LicenseVersion returns null, null &lt; appVersion is
        /// false, so the method returns false. It returns true only when a parsed license version
        /// is strictly below the app's major version.
        /// </summary>
        public static bool IsLicenseVersionLessThenAppVersion(SoftwareTypes softwareType)
        {
            int? decryptedLicenseValue = LicenseVersion(softwareType);
            int appVersion = AppVersion();

            if (!(decryptedLicenseValue < appVersion))
                return false;

            return true;
        }

        public static void SetCurrentDate(SoftwareTypes softwareType)
        {
            // The start date comes from SSHUtilities.GetDate, cut to midnight. It is stored
            // encrypted under the same key and hashing flag that DailyEvaluationValidation later
            // passes to GetEvaluationDaysLeft.
            DateTime currentDate = SSHUtilities.GetDate().Date;
            LicenseRegistryManager.RegistrySetStartDate(EncDec.Encrypt(currentDate.ToString(), true, LicensingConstants.EncDecRenmeMexSecretKey), softwareType);
        }

        /// <summary>
        /// Runs every restriction action, in order, whenever GetEvaluationDaysLeft returns null.
        /// That covers an expired trial, and also a missing or unreadable start date; while any
        /// days remain, nothing runs.
        /// </summary>
        public static void DailyEvaluationValidation(SoftwareTypes softwareType,
            params Action[] restrictionActions)
        {
            int? evalDaysLeft = GetEvaluationDaysLeft(softwareType, LicensingConstants.EncDecRenmeMexSecretKey);
            if (!evalDaysLeft.HasValue)
            {
                // User Evaluation period has expired and needs to buy a license.
                foreach (var restrictionAction in restrictionActions)
                {
                    restrictionAction();
                }
            }
        }
        
        public static bool Activate(string activationFilePath, SoftwareTypes softwareType)
        {
            bool result = false;
            // Only the file suffix picks the path. A .olic file is a zip archive whose license
            // file is first copied into the license directory, while a .lic file goes straight to
            // InitLicense. Any other suffix throws, after GetLicenseFilePath has already created
            // the license directory.
            bool isOmniicActivationFile = activationFilePath.EndsWith(".olic");
            bool isZenlelinActivationFile = activationFilePath.EndsWith(".lic");
            string licenseFilePath = GetLicenseFilePath();

            string tempDir = System.IO.Path.Combine(System.IO.Path.GetTempPath(),
                LicensingConstants.RenmemexActivationTempFolderName);

            string tempPath = System.IO.Path.Combine(tempDir, LicensingConstants.RenmemexActivationLicFileName);

            if (!isOmniicActivationFile && !isZenlelinActivationFile)
            {
                _logger.Error(ErrorMessages.ActivationFileNotFound);
                throw new Exception(ErrorMessages.ActivationFileNotFound);
            }
                
            //extract zip  .olic(OmniIC activation format)
            try
            {
                if (isOmniicActivationFile)
                {
                    using (var zipFile = Ionic.Zip.ZipFile.Read(activationFilePath))
                    {
                        zipFile.ExtractAll(tempDir,
                            Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
                    }

                    // If the archive held no file with the expected name, nothing is copied.
                    // InitLicense always receives the original activation file path, not the
                    // copied file.
                    if (System.IO.File.Exists(tempPath))
                    {
                        if (System.IO.File.Exists(licenseFilePath))
                        {
                            System.IO.File.Delete(licenseFilePath);
                        }
                        System.IO.File.Copy(tempPath, licenseFilePath);
                    }
                }
                result = InitLicense(activationFilePath, softwareType);
            }
            catch (Exception ex)
            {
                _logger.Error(ErrorMessages.LicenseActivationError, ex);
                // Failures are logged and rethrown, so the temp-directory cleanup below is
                // skipped.
                throw ex;
            }
            // delete temp if exist
            try
            {
                // This is a recursive delete of the scratch folder. When that folder is absent, as
                // after a .lic activation with no earlier .olic run, the resulting exception is
                // only logged as a warning.
                System.IO.Directory.Delete(tempDir, true);
            }
            catch (Exception ex1)
            {
                _logger.WarnFormat(string.Format(ErrorMessages.UnableToDeleteDirectory, tempDir), ex1);
            }

            if (!result)
            {
                _logger.Info(ErrorMessages.ActivationFailed);
            }

            return result;
        }

        public static string GetLicenseFilePath()
        {
            return System.IO.Path.Combine(GetLicenseDirectory(), LicensingConstants.RenmemexActivationLicFileName);
        }

        /// <summary>
        /// Creates the license directory on demand, so GetLicenseFilePath and everything that calls
        /// it can change the file system.
        /// </summary>
        public static string GetLicenseDirectory()
        {

            if (!System.IO.Directory.Exists(LicensingConstants.licenseFileDirectory))
            {
                System.IO.Directory.CreateDirectory(LicensingConstants.licenseFileDirectory);
            }
            return LicensingConstants.licenseFileDirectory;
        }

        /// <summary>
        /// Deserialises the encrypted file into CustomerProperties and rejects it unless one of its
        /// MAC addresses belongs to an active adapter and its product major version equals the
        /// installed server's. It then stores the activation key and support date and re-reads the
        /// record through IsLicensed. Any failure before SetLicense throws with no registry write.
        /// </summary>
        public static bool InitLicense(string filePath, SoftwareTypes softwareType)
        {
            CustomerProperties license = new CustomerProperties();
            LicenseTypes licenseType;

            try
            {
                // Deserialisation errors are logged with their message but rethrown as a new
                // exception, so callers see only InvalidLicenseFileError.
                license = (CustomerProperties)SSHUtilities.DeserializeEncryptedFile(license, filePath,
                    LicensingConstants.EncDecRenmeMexSecretKey);
            }
            catch (Exception ex)
            {
                _logger.ErrorFormat(ErrorMessages.InvalidLicenseFileError, ex.Message);
                throw new Exception(ErrorMessages.InvalidLicenseFileError);
            }

            ValidateLicenseWithPhysicalAddresses(license);

            // The license version is whatever follows the last 'v' in ProductName: "Name v7.3"
            // gives "7.3", which is then compared by its major part, 7. A name without any 'v'
            // passes the whole name on.
            ValidateLicenseAndRENMEMEXVersions(license.ProductName.Split('v').LastOrDefault(),
                LicenseRegistryManager.GetServerVersion());

            // Any license type other than None is recorded as Paid, so a Subscription built by
            // GetCustomerProperties is stored as Paid.
            licenseType = license.LicenseType == LicenseTypes.None ? LicenseTypes.None : LicenseTypes.Paid;

            LicenseRegistryManager.SetLicense(license.ActivationKey,
                softwareType,
                licenseType,
                license.SupportExpirationDate?.Date.ToString());

            // The licensed decision comes from the registry record SetLicense just wrote. The
            // detailed info is written only when that record passes IsLicensed.
            bool licensed = IsLicensed(softwareType, LicensingConstants.EncDecRenmeMexSecretKey);
            // Write license data to LicenseInfo record
            if (licensed)
            {
                LicenseRegistryManager.SetLicenseInfoToRegistry(license, softwareType);
            }

            return licensed;
        }

        /// <summary>
        /// Builds the request XML from the form fields plus this machine's MAC address string and
        /// the installed server version. A null field value produces an empty element.
        /// </summary>
        public static XElement GenerateLicenseRequest(LicenseRequest licenseRequest)
        {
            XElement xRoot = new XElement(LicensingConstants.LicenseRequestRoot);

            string macAddress = LicenseAPIManager.GetMachineMACAddress();
            string serverVersion = LicenseRegistryManager.GetServerVersion();


            xRoot.Add(new XElement("FirstName", licenseRequest.FirstName));
            xRoot.Add(new XElement("LastName", licenseRequest.LastName));
            xRoot.Add(new XElement("EmailAddress", licenseRequest.EmailAddress));
            xRoot.Add(new XElement("CompanyName", licenseRequest.CompanyName));
            xRoot.Add(new XElement("PhoneNumber", licenseRequest.PhoneNumber));
            xRoot.Add(new XElement("ActivationKey", licenseRequest.ActivationKey));
            xRoot.Add(new XElement(LicensingConstants.LicenseRequestMACAddressesElement, macAddress));
            xRoot.Add(new XElement("Version", serverVersion));

            return xRoot;
        }

        /// <summary>
        /// Throws when CreatedAt plus ValidFor days falls on or before today; a null license, or
        /// one missing either value, passes. Example: a license created on the 1st and valid for 10
        /// days expires on the 11th, so activation fails from the 11th on.
        /// </summary>
        public static void IsLicenseValidForActivation(License license)
        {
            if (license != null && license.CreatedAt.HasValue && license.ValidFor.HasValue)
            {
                DateTime? expirationDate = license.CreatedAt?.Date.AddDays(license.ValidFor.GetValueOrDefault());
                if (DateTime.Today >= expirationDate)
                {
                    throw new Exception(ErrorMessages.CurrentLicenseIsNotValidAnymore);
                }
            }
        }

        /// <summary>
        /// A positive customerId takes precedence over orderId; with only an orderId, the name
        /// comes from the order's billing details. Both API calls block on Result. Expiry strings
        /// are parsed with the current culture and throw on bad text. A support-expiry date makes
        /// the type Subscription, otherwise None.
        /// </summary>
        public static CustomerProperties GetCustomerProperties(int customerId, int orderId, string licenseExpires, string licenseSupportExpires, SoftwareTypes softwareType)
        {
            Customer customer;

            if (customerId > 0)
            {
                customer = LicenseAPIManager.GetCustomerByIdAsync(customerId).Result;
            }
            else if (orderId > 0)
            {
                var order = LicenseAPIManager.GetOrderByIdAsync(orderId).Result;
                customer = new Customer()
                {
                    FirstName = order?.Billing?.FirstName,
                    LastName = order?.Billing?.LastName,
                };
            }
            else
            {
                throw new Exception(ErrorMessages.UserIdInvalid);
            }

            var expires = default(DateTime?);
            if (!string.IsNullOrEmpty(licenseExpires))
            {
                expires = DateTime.Parse(licenseExpires).Date;
            }

            var supportExpires = default(DateTime?);
            if (!string.IsNullOrEmpty(licenseSupportExpires))
            {
                supportExpires = DateTime.Parse(licenseSupportExpires).Date;
            }

            return new CustomerProperties()
            {
                MACAddresses = LicenseAPIManager.GetMachineMACAddress(),
                ExpirationDate = expires,
                SupportExpirationDate = supportExpires,
                FirstName = customer.FirstName,
                LastName = customer.LastName,
                LicenseType = supportExpires.HasValue ? LicenseTypes.Subscription : LicenseTypes.None
            };
        }

        /// <summary>
        /// Throws MACNotLicensed unless at least one of this machine's pipe-separated MAC addresses
        /// appears in the API's list for the license whose key is the first field of the registry
        /// record. Example: "KEY|42" looks up KEY, MAC rows "A1|B2" and "C3" flatten to A1, B2 and
        /// C3, and a machine reporting B2 passes.
        /// </summary>
        public static async Task ValidateMACsLicensing()
        {
            // get license key from registry and load the license info
            var licenseKey = LicenseRegistryManager.GetLicenseRegistryRecord(SoftwareTypes.RENMEMEX)
                .Split('|')
                .FirstOrDefault();

            var licenseInfo = await LicenseAPIManager.GetLicenseByKeyAsync(licenseKey);

            // using license id returned from above call get licensed mac addresses
            var mACsInfo = await LicenseAPIManager.GetMACsByLicenseIdAsync(licenseInfo.Id);
            IEnumerable<string> mACsRecords = mACsInfo.Data;

            // split all mac records by "|" to get a list of mac addresses
            var licensedMACs = mACsRecords.SelectMany(macRecord => macRecord.Split('|'));

            // licensedMACs is a lazy query, so Any and each Contains below split the records
            // again.
            if (licensedMACs == null || !licensedMACs.Any())
            {
                throw new Exception(ErrorMessages.MACNotLicensed);
            }

            // get current machine mac addreses
            var currentMACs = LicenseAPIManager.GetMachineMACAddress().Split('|');

            // check if licensed mac addresses don't contain current machine mac addreses throw error
            if (!currentMACs.Any(currentMAC => licensedMACs.Contains(currentMAC)))
            {
                throw new Exception(ErrorMessages.MACNotLicensed);
            }
        }

        /// <summary>
        /// Returns true unless the product is licensed and its stored expiration date has already
        /// passed; an expiration of today still counts because Days is 0. Unlicensed products and
        /// records without a date also give true. Exceptions are logged and rethrown.
        /// </summary>
        public static async Task<bool> IsLicenseSupportValid()
        {
            try
            {
                bool licensed = true;
                if (IsLicensed(SoftwareTypes.RENMEMEX, LicensingConstants.EncDecRenmeMexSecretKey))
                {
                    var licenseInfoRecord = LicenseRegistryManager.GetLicenseInfoData(SoftwareTypes.RENMEMEX);

                    if (licenseInfoRecord.ExpirationDate != null)
                    {
                        licensed = ((licenseInfoRecord.ExpirationDate.Value.Date - DateTime.Today.Date).Days >= 0) ? true : false;
                    }
                }

                return licensed;
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Only the text before the first dot is compared, as strings: "7.3" and "7.9.1" match,
        /// while "7" and "07" do not.
        /// </summary>
        public static void ValidateLicenseAndRENMEMEXVersions(string licenseVersion, string serverVersion)
        {
            if (string.IsNullOrEmpty(licenseVersion))
            {
                throw new Exception(ErrorMessages.LicenseVersionNotExist);
            }

            if (string.IsNullOrEmpty(serverVersion))
            {
                throw new Exception(ErrorMessages.ZENLELINIversionNotExist);
            }

            // split by . take first number (example "7.3.9.6" -> 7)
            var licenseMajorVersion = licenseVersion.Split('.').FirstOrDefault();

            // split by . take first number (example "7.3.9.6" -> 7)
            var renmemexMajorVersion = serverVersion.Split('.').FirstOrDefault();

            if (renmemexMajorVersion != licenseMajorVersion)
            {
                throw new Exception(ErrorMessages.LicenseNotForCurrentVersion);
            }
        }
        /// <summary>
        /// Matches the license's pipe-separated MAC list against the adapters that are currently
        /// Up. PhysicalAddress.ToString gives uppercase hex with no separators, so license entries
        /// match only in that form.
        /// </summary>
        private static void ValidateLicenseWithPhysicalAddresses(CustomerProperties customerProperties)
        {
            List<string> physicalMachineAddresses = NetworkInterface.GetAllNetworkInterfaces()
                                                .Where(nic => nic.OperationalStatus == OperationalStatus.Up)
                                                .Select(nic => nic.GetPhysicalAddress().ToString())
                                                .ToList();

            if (!customerProperties.MACAddresses.Split('|').ToList().Where(macAddress => physicalMachineAddresses.Contains(macAddress)).Any())
            {
                _logger.Error("Uploaded liscence file is not for your current machine");
                throw new Exception(ErrorMessages.InvalidMacAddressLicenseFile);
            }
        }

        /// <summary>
        /// Returns null when the record has no 'V' after its first dash. Otherwise the text after
        /// the last 'V' is parsed, and a non-numeric tail comes back as 0, the value TryParse
        /// leaves on failure.
        /// </summary>
        public static int? LicenseVersion(SoftwareTypes softwareType)
        {
            var decryptedValue = GetDecryptedLicenseValue(softwareType);
            if (decryptedValue != null)
            {
                int version;
                int.TryParse(decryptedValue, out version);
                return version;
            }
            return null;
        }

        /// <summary>
        /// Moves support-expiration values between the current and previous registry slots during
        /// installs. When a previous value exists, the two slots are swapped, unless the previously
        /// installed major version is newer than the app, or equal on an update, in which case
        /// nothing changes. With no previous value, the current value is saved as previous and a
        /// new encrypted expiry of now plus UpdatedVersionLicenseExpirationDays is written. A null
        /// supportExpirationRecord does nothing.
        /// </summary>
        public static void SetUpdatedActivationPeriod(RegistryKey registry, string supportExpirationRecord, bool isUpdate = false)
        {
            var previousSupportExpirationRecord = registry.GetValue(LicensingConstants.PreviousSupportExpirationDateKeyValue);
            var supportExpirationDateRecord = registry.GetValue(LicensingConstants.SupportExpirationDateKeyValue);

            if (supportExpirationRecord != null)
            {
                if (previousSupportExpirationRecord != null)
                {
                    var previousServerVersion = LicenseRegistryManager.GetServerVersion(true);

                    if (previousServerVersion != null)
                    {
                        // Example: a previous major version of 8 with app version 7 returns early.
                        // A previous 7 with app 7 returns early only when isUpdate is true;
                        // otherwise the slots are swapped.
                        if ((PreviousInstalledVersion(previousServerVersion) == AppVersion() && isUpdate) ||
                            (PreviousInstalledVersion(previousServerVersion) > AppVersion()))
                        {
                            //Version is not changed
                            //is used to differentiate between if previous installation was 
                            //checkLicense (isUpdate == false) which means that the customer installed
                            // the newer version for the first time- in this installation it does not reference that its an update (set the new DateTime.Now.AddDays to last support expiration Date)
                            //from (isUpdate == true) which means that its a custumer update keeps the last support expiration date)

                            //Installed version version on dom wizard is a previous version
                            return;
                        }
                    }

                    registry.SetValue(LicensingConstants.SupportExpirationDateKeyValue, previousSupportExpirationRecord);
                    registry.SetValue(LicensingConstants.PreviousSupportExpirationDateKeyValue, supportExpirationDateRecord);
                    return;
                }

                registry.SetValue(LicensingConstants.PreviousSupportExpirationDateKeyValue, supportExpirationDateRecord);
                DateTime expirationDate = DateTime.Now.AddDays(LicensingConstants.UpdatedVersionLicenseExpirationDays);
                var updatedSupportExpirationRecord = expirationDate.ToString();
                registry.SetValue(LicensingConstants.SupportExpirationDateKeyValue, EncDec.Encrypt(updatedSupportExpirationRecord, true, LicensingConstants.EncDecRenmeMexSecretKey));
            }
        }

        /// <summary>
        /// Swaps the current and previous support-expiration values when the passed record is
        /// non-null and a current value exists. The current value is read first so the swap keeps
        /// it.
        /// </summary>
        public static void RollbackSupportExpirationPeriod(RegistryKey registry, string previousSupportExpirationRecord)
        {
            var supportExpirationRecord = registry.GetValue(LicensingConstants.SupportExpirationDateKeyValue);
            if (previousSupportExpirationRecord != null && registry.GetValue(LicensingConstants.SupportExpirationDateKeyValue) != null)
            {
                registry.SetValue(LicensingConstants.SupportExpirationDateKeyValue, registry.GetValue(LicensingConstants.PreviousSupportExpirationDateKeyValue));
                registry.SetValue(LicensingConstants.PreviousSupportExpirationDateKeyValue, supportExpirationRecord);
            }
        }

        private static string GetDecryptedLicenseValue(SoftwareTypes softwareType)
        {
            return GetLicenseVersionFromRecord(LicenseRegistryManager.GetLicenseRegistryRecord(softwareType));
        }

        /// <summary>
        /// Takes the second dash-separated field and returns what follows its last 'V'. Example:
        /// "X-AV12" gives "AV12" and then "12". A record with no dash throws
        /// IndexOutOfRangeException.
        /// </summary>
        private static string GetLicenseVersionFromRecord(string licenseRecord)
        {
            if (licenseRecord != null)
            {
                string decryptedValue = licenseRecord.Split('-')[1];
                if (decryptedValue.Contains('V'))
                {
                    return decryptedValue.Split('V').LastOrDefault();
                }
            }
            return null;
        }

        private static int AppVersion()
        {
            var currentAppVersion = LicenseRegistryManager.GetServerVersion();
            if (currentAppVersion == null)
            {
                currentAppVersion = LicenseRegistryManager.GetClientVersion();
            }
            return int.Parse(currentAppVersion?.Split('.')?.FirstOrDefault());
        }

        /// <summary>
        /// Returns the first dot-separated segment as an int; "8.1" gives 8, and non-numeric text
        /// throws FormatException.
        /// </summary>
        private static int PreviousInstalledVersion(string previousServerVersion)
        {
            var previousVersion = previousServerVersion.Split('.').FirstOrDefault();
            return int.Parse(previousVersion);
        }
    }
}
