/*
 * Keeps licensing state in the registry: an encrypted evaluation start date, a license record
 * whose last '|' segment is checked for activation, and a pair of current and previous
 * support-expiration values that are swapped on upgrade and rollback. Activation takes a .lic file
 * or a zipped .olic file and may copy the extracted license into the license directory. It then
 * decrypts the customer properties, checks them against the machine's active network adapters and
 * the server's major version, and writes the license through LicenseRegistryManager. Version
 * checks use only the text before the first '.' of the app or server version, and the text after
 * the last 'V' in the license record. Several checks report failure by throwing Exception with a
 * message from ErrorMessages, not by returning false.
 */
using log4net;
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Linq;
using Ionic.Zip;
using Zenlelin.Common.Domain.Constants;
using Zenlelin.Common.Domain.Constants.Licensing;
using Zenlelin.Common.Domain.Enums.Licensing;
using Zenlelin.Common.Domain.Models.Licensing;
using Zenlelin.Common.Encryption;
using Zenlelin.Common.Registry;
using Microsoft.Win32;
using System.IO;

namespace Zenlelin.Common.Licensing
{
    /// <summary>
    /// Responsible for all licensing flows.
    /// </summary>
    public class LicenseManager
    {
        /// <summary>
        /// One logger named after the declaring type, shared by every static method here.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Returns the whole days left before the evaluation ends, or null when no start date is
        /// stored, when decryption or date parsing fails, or when the period is over. For example,
        /// if the start date plus EvaluationPeriod falls three days after today, the result is 3.
        /// Only dates are compared, so the time of day never changes the count.
        /// </summary>
        public static int? GetEvaluationDaysLeft(SoftwareTypes softwareType, string secretKey, bool dateFromWeb = true)
        {
            int? days = null;

            var startDateEncrypted = LicenseRegistryManager.RegistryGetStartDate(softwareType);
            if (!string.IsNullOrEmpty(startDateEncrypted))
            {
                try
                {
                    // The caller supplies the key, and it must match the key SetCurrentDate
                    // encrypts with. Any decryption error is caught below and logged, and null is
                    // returned.
                    var startDate = EncDec.Decrypt(startDateEncrypted, true, secretKey);
                    DateTime startDateTime;
                    if (DateTime.TryParse(startDate, out startDateTime))
                    {
                        var now = DateTime.Now;
                        startDateTime = startDateTime.AddDays(LicensingConstants.EvaluationPeriod);
                        // The comparison is strict, so on the day the period ends the result is
                        // null, the same as for an expired evaluation.
                        if (now.Date.CompareTo(startDateTime.Date) < 0)
                        {
                            var daysLeft = (int)(startDateTime.Date - now.Date).TotalDays;
                            if (daysLeft > 0)
                                days = daysLeft;
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex.Message, ex);
                }
            }
            return days;
        }

        /// <summary>
        /// Check if RENMEMEX is licensed.
        /// </summary>
        public static bool IsLicensed(SoftwareTypes softwareType)
        {
            var result = false;
            var licenseDataStr = LicenseRegistryManager.GetLicenseRegistryRecord(softwareType);

            var key = licenseDataStr?.Split('|')?.LastOrDefault();

            if (!string.IsNullOrEmpty(key))
            {
                try
                {
                    if (key == "hOGR4gG2LsRT5F3YoBw0TQ==")
                        result = true;
                    else if (key == "DijN2ncwxk8=")
                        result = true;
                    else
                    {
                        var i = 0;
                        if (int.TryParse(key, out i))
                        {
                            result = true;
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
        /// Check if license version is less then app version
        /// example : license version = 18, app version = 17
        /// </summary>
        /// <param name="softwareType"></param>
        /// <returns></returns>
        public static bool IsLicenseVersionLessThenAppVersion(SoftwareTypes softwareType)
        {
            var licenseversion = LicenseVersion(softwareType);
            var appVersion = AppVersion();

            return licenseversion < appVersion && licenseversion != null;
        }

        /// <summary>
        /// Check if app version is less then license version
        /// example : app version = 17, license version = 18
        /// </summary>
        /// <param name="softwareType"></param>
        /// <returns></returns>
        public static bool IsAppVersionLessThenLicenseVersion(SoftwareTypes softwareType)
        {
            var appVersion = AppVersion();
            var licenseversion = LicenseVersion(softwareType);

            return appVersion < licenseversion && licenseversion != null;
        }

        /// <summary>
        /// Sets current date to registry in encrypted form.
        /// </summary>
        public static void SetCurrentDate(SoftwareTypes softwareType)
        {
            // The date comes from SSHUtilities.GetDate and is cut to midnight. It is encrypted
            // with the same fixed key that DailyEvaluationValidation passes to
            // GetEvaluationDaysLeft, so that method can read it back.
            var now = SSHUtilities.GetDate();
            now = now.Date;
            LicenseRegistryManager.RegistrySetStartDate(EncDec.Encrypt(now.ToString(), true, LicensingConstants.EncDecRenmeMexSecretKey), softwareType);
        }

        /// <summary>
        /// If evaluation is expired, then restrictions are raised.
        /// </summary>
        public static void DailyEvaluationValidation(SoftwareTypes softwareType, params Action[] restrictionActions)
        {
            // A null result covers a missing start date, an unreadable start date and an expired
            // evaluation alike. In each of these cases every action runs in the order given; with
            // no actions, nothing happens.
            var daysLeft = GetEvaluationDaysLeft(softwareType, LicensingConstants.EncDecRenmeMexSecretKey);
            if (!daysLeft.HasValue)
            {
                // Toggle all restrictions.
                foreach (var restrictionAction in restrictionActions)
                    restrictionAction();
            }
        }

        /// <summary>
        /// Activate license from provided file path. Allows to activate offline copies via selecting compressed .olic with license.
        /// </summary>
        public static bool Activate(string activationFilePath, SoftwareTypes softwareType)
        {
            bool activationSuccess = false;
            // EndsWith with a string argument is case-sensitive, so a path ending in ".OLIC"
            // matches neither extension and is rejected below.
            bool compressed = activationFilePath.EndsWith(".olic");
            bool dotlib = activationFilePath.EndsWith(".lic");

            // GetLicenseFilePath creates the license directory if it is missing, so the copy below
            // has a target folder.
            var licenseFilePath = GetLicenseFilePath();

            string tempPath = Path.Combine(Path.GetTempPath(), LicensingConstants.RenmemexActivationTempFolderName);
            string license = Path.Combine(tempPath, LicensingConstants.RenmemexActivationLicFileName);

            // The error is thrown before any file or registry value is touched.
            if (!compressed && !dotlib)
            {
                _logger.Error(ErrorMessages.ActivationFileNotFound);
                throw new Exception(ErrorMessages.ActivationFileNotFound);
            }

            // If file with license is .olic, then it is compressed.
            // We unzipping license data to different folder, than move license file to License folder.

            try
            {
                if (compressed)
                {
                    // Files already in the temporary folder are overwritten silently. The license
                    // is copied only if the archive held a file with the expected license name,
                    // and any earlier license file is deleted first.
                    using (var zip = ZipFile.Read(activationFilePath))
                    {
                        // Extract license data to temporary folder in GetTempPath.
                        zip.ExtractAll(tempPath, ExtractExistingFileAction.OverwriteSilently);
                    }

                    if (File.Exists(license))
                    {
                        if (File.Exists(licenseFilePath))
                        {
                            File.Delete(licenseFilePath);
                        }
                        File.Copy(license, licenseFilePath);
                    }
                }

                // InitLicense decrypts the file at activationFilePath, the path the caller gave,
                // not the copy in the license directory.
                activationSuccess = InitLicense(activationFilePath, softwareType);
            }
            catch (Exception e)
            {
                _logger.Error(ErrorMessages.LicenseActivationError, e);
                // Because the exception leaves the method here, the temporary folder is not
                // removed in this case.
                throw e;
            }

            // For a .lic file the temporary folder may never have been created, so the delete can
            // fail. That failure is only logged as a warning and does not change the result.
            try
            {
                // Temp path where extracted zip is stored.
                Directory.Delete(tempPath, true);
            }
            catch (Exception ex)
            {
                _logger.WarnFormat(string.Format(ErrorMessages.UnableToDeleteDirectory, tempPath), ex);
            }

            // False here means IsLicensed rejected the key that InitLicense wrote.
            if (!activationSuccess)
                _logger.Info(ErrorMessages.ActivationFailed);

            return activationSuccess;
        }

        public static string GetLicenseFilePath()
        {
            var directory = GetLicenseDirectory();
            return Path.Combine(directory, LicensingConstants.RenmemexActivationLicFileName);
        }

        /// <summary>
        /// The directory is created on demand, so a path returned by GetLicenseFilePath can be
        /// written to at once.
        /// </summary>
        public static string GetLicenseDirectory()
        {
            if (!Directory.Exists(LicensingConstants.licenseFileDirectory))
            {
                Directory.CreateDirectory(LicensingConstants.licenseFileDirectory);
            }
            return LicensingConstants.licenseFileDirectory;
        }

        /// <summary>
        /// The steps run in a fixed order: decrypt, match MAC addresses, match major versions,
        /// write the license, then verify it. Any failing check throws before the registry is
        /// written.
        /// </summary>
        public static bool InitLicense(string filePath, SoftwareTypes softwareType)
        {
            CustomerProperties customerProperties = new CustomerProperties();

            try
            {
                customerProperties = (CustomerProperties)SSHUtilities.DeserializeEncryptedFile(customerProperties, filePath, LicensingConstants.EncDecRenmeMexSecretKey);
            }
            catch (Exception e)
            {
                _logger.ErrorFormat(ErrorMessages.InvalidLicenseFileError, e.Message);
                throw new Exception(ErrorMessages.InvalidLicenseFileError);
            }

            // Validating license file with mac addresses
            ValidateLicenseWithPhysicalAddresses(customerProperties);

            // The license version is the text after the last lowercase 'v' in ProductName. For
            // example, "Server v18.2" splits into "Ser", "er " and "18.2", so "18.2" is checked
            // against the server version.
            ValidateLicenseAndRENMEMEXVersions(customerProperties.ProductName.Split('v').LastOrDefault(), LicenseRegistryManager.GetServerVersion(false));

            // Any license type other than Yearly is stored as Permanent.
            LicenseTypes licenseType = customerProperties.LicenseType == LicenseTypes.Yearly ? LicenseTypes.Yearly : LicenseTypes.Permanent;

            LicenseRegistryManager.SetLicense(customerProperties.ActivationKey, softwareType, licenseType, customerProperties.SupportExpirationDate?.Date.ToString());

            // Check if server is licensed and if true, save info to registry
            var isLicensed = IsLicensed(softwareType);
            if (isLicensed)
                LicenseRegistryManager.SetLicenseInfoToRegistry(customerProperties, softwareType);

            return isLicensed;
        }

        /// <summary>
        /// The request always has the same elements in a fixed order. The MAC element holds
        /// whatever GetMachineMACAddress returns, which other methods here split on '|'.
        /// </summary>
        public static XElement GenerateLicenseRequest(LicenseRequest licenseRequest)
        {
            XElement generatedModel = new XElement(LicensingConstants.LicenseRequestRoot);

            var macAddress = LicenseAPIManager.GetMachineMACAddress();
            var serverVersion = LicenseRegistryManager.GetServerVersion(false);

            generatedModel.Add(new XElement("FirstName", licenseRequest.FirstName));
            generatedModel.Add(new XElement("LastName", licenseRequest.LastName));
            generatedModel.Add(new XElement("EmailAddress", licenseRequest.EmailAddress));
            generatedModel.Add(new XElement("CompanyName", licenseRequest.CompanyName));
            generatedModel.Add(new XElement("PhoneNumber", licenseRequest.PhoneNumber));
            generatedModel.Add(new XElement("ActivationKey", licenseRequest.ActivationKey));
            generatedModel.Add(new XElement(LicensingConstants.LicenseRequestMACAddressesElement, macAddress));
            generatedModel.Add(new XElement("Version", serverVersion));

            return generatedModel;
        }

        /// <summary>
        /// Throws once today reaches CreatedAt's date plus ValidFor days. For example, a license
        /// created on the 1st with ValidFor 30 is rejected from the 31st on. If the license is null
        /// or either value is missing, nothing is checked.
        /// </summary>
        public static void IsLicenseValidForActivation(License license)
        {
            if (license?.CreatedAt != null && license?.ValidFor != null)
            {
                var expiresAfterDays = license.CreatedAt?.Date.AddDays(license.ValidFor ?? 0);
                if (DateTime.Today >= expiresAfterDays)
                    throw new Exception(ErrorMessages.CurrentLicenseIsNotValidAnymore);
            }
        }

        /// <summary>
        /// A customer id takes priority over an order id. With only an order id, the name comes
        /// from the order's billing details and is null when those are missing. .Result blocks the
        /// caller until the lookup finishes.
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
                customer = new Customer { FirstName = order?.Billing?.FirstName, LastName = order?.Billing?.LastName };
            }
            else
            {
                throw new Exception(ErrorMessages.UserIdInvalid);
            }

            DateTime? mergedLicenseExpirationDate = null;
            // DateTime.Parse uses the current culture and throws on text it cannot read; only the
            // date part is kept.
            if (!string.IsNullOrEmpty(licenseExpires))
                mergedLicenseExpirationDate = DateTime.Parse(licenseExpires).Date;

            DateTime? supportExpiration = null;
            if (!string.IsNullOrEmpty(licenseSupportExpires))
                supportExpiration = DateTime.Parse(licenseSupportExpires).Date;

            var customerData = new CustomerProperties
            {
                MACAddresses = LicenseAPIManager.GetMachineMACAddress(),
                ExpirationDate = mergedLicenseExpirationDate,
                SupportExpirationDate = supportExpiration,
                FirstName = customer.FirstName,
                LastName = customer.LastName,
                LicenseType = supportExpiration == null ? LicenseTypes.Yearly : LicenseTypes.Permanent
            };
            return customerData;
        }

        public static async Task ValidateMACsLicensing()
        {
            // The license key is the first '|' segment of the Server record. Each MAC record
            // returned for that license is split on '|' as well, and the pieces are flattened into
            // one list.
            var licensedMACs = (await LicenseAPIManager.GetMACsByLicenseIdAsync((await LicenseAPIManager.GetLicenseByKeyAsync(LicenseRegistryManager.GetLicenseRegistryRecord(SoftwareTypes.Server).Split('|').FirstOrDefault())).Id)).Data
                                 .SelectMany(macRecord => macRecord.Split('|'));

            if (licensedMACs == null || !licensedMACs.Any())
                throw new Exception(ErrorMessages.MACNotLicensed);

            var currentMACs = LicenseAPIManager.GetMachineMACAddress().Split('|');
            // Passes if at least one of this machine's MAC addresses appears in the licensed list;
            // otherwise it throws.
            if (!currentMACs.Any(currentMAC => licensedMACs.Contains(currentMAC)))
                throw new Exception(ErrorMessages.MACNotLicensed);
        }

        /// <summary>
        /// Returns true when the server is not licensed or has no expiration date. Otherwise it
        /// returns true only while the expiration date is still ahead: expiring tomorrow gives 1
        /// and true, expiring today gives 0 and false. Errors are logged and thrown again.
        /// </summary>
        public async static Task<bool> IsLicenseSupportValid()
        {
            var isChecked = true;
            try
            {

                if (IsLicensed(SoftwareTypes.Server))
                {
                    LicenseInfo licenseData = LicenseRegistryManager.GetLicenseInfoData(SoftwareTypes.Server);
                    if (licenseData.ExpirationDate != null)
                    {
                        isChecked = (int)(licenseData.ExpirationDate.Value.Date - DateTime.Today.Date).TotalDays > 0;
                    }
                }
                return isChecked;
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                throw ex;
            }
        }

        public static void ValidateLicenseAndRENMEMEXVersions(string licenseVersion, string serverVersion)
        {
            if (string.IsNullOrEmpty(licenseVersion))
                throw new Exception(ErrorMessages.LicenseVersionNotExist);

            if (string.IsNullOrEmpty(serverVersion))
                throw new Exception(ErrorMessages.ZENLELINIversionNotExist);
            
            // The major parts are compared as strings. "18.2" and "18.0.5" match on "18", but "18"
            // and "018" do not.
            var licenseVersionSplitted = licenseVersion.Split('.').FirstOrDefault();
            var mawiversionSplitted    = serverVersion.Split('.').FirstOrDefault();
        
            if(mawiversionSplitted != licenseVersionSplitted)
                throw new Exception(ErrorMessages.LicenseNotForCurrentVersion);
        }

        private static void ValidateLicenseWithPhysicalAddresses(CustomerProperties customerProperties)
        {
            // PhysicalAddress.ToString gives uppercase hex digits with no separators, so the MAC
            // addresses in the license file must use that form to match.
            var physicalMachineAddresses = NetworkInterface.GetAllNetworkInterfaces()
                               .Where(nic => nic.OperationalStatus == OperationalStatus.Up)
                               .Select(nic => nic.GetPhysicalAddress().ToString())
                               .ToList();

            // Only adapters that are up count; one match between the file's '|'-separated list and
            // these adapters is enough.
            var uploadedMacs = customerProperties.MACAddresses.Split('|').ToList();
            var matchedMACs = uploadedMacs.Where(i => physicalMachineAddresses.Contains(i)).ToList();
            if (!matchedMACs.Any())
            {
                _logger.Error("Uploaded liscence file is not for your current machine");
                throw new Exception(ErrorMessages.InvalidMacAddressLicenseFile);
            }
        }

        /// <summary>
        /// Returns null when there is no record or the record has no 'V'. Non-numeric version text
        /// gives 0, because TryParse sets its output to 0 when it fails.
        /// </summary>
        public static int? LicenseVersion(SoftwareTypes softwareType)
        {
            var licenseVersionStr = GetDecryptedLicenseValue(softwareType);
            if (licenseVersionStr != null)
            {
                int licenseVersion;
                int.TryParse(licenseVersionStr, out licenseVersion);
                return licenseVersion;
            }
            return null;
        }

        /// <summary>
        /// The registry holds a current and a previous support-expiration value. If a previous
        /// value exists, the two are swapped, except when the app's major version equals the
        /// previously installed one during an update, or is lower than it; in those cases nothing
        /// changes. If no previous value exists, the current value becomes the previous one, and
        /// the new current value is now plus UpdatedVersionLicenseExpirationDays, encrypted and
        /// including the time of day.
        /// </summary>
        public static void SetUpdatedActivationPeriod(RegistryKey registry, bool isUpdate = false)
        {
            var previousActivation = registry.GetValue(LicensingConstants.PreviousSupportExpirationDateKeyValue);
            var supportExpiration = registry.GetValue(LicensingConstants.SupportExpirationDateKeyValue);

            if (previousActivation != null)
            {
                var previousServerVersion = LicenseRegistryManager.GetServerVersion(true);
                if (previousServerVersion != null && ((AppVersion() == PreviousInstalledVersion(previousServerVersion) && isUpdate)
                                           || AppVersion() < PreviousInstalledVersion(previousServerVersion)))
                    return;

                registry.SetValue(LicensingConstants.SupportExpirationDateKeyValue, previousActivation);
                registry.SetValue(LicensingConstants.PreviousSupportExpirationDateKeyValue, supportExpiration);
            }
            else
            {
                registry.SetValue(LicensingConstants.PreviousSupportExpirationDateKeyValue, supportExpiration);
                var supportExpirationDate = DateTime.Now.AddDays(LicensingConstants.UpdatedVersionLicenseExpirationDays).ToString();
                registry.SetValue(LicensingConstants.SupportExpirationDateKeyValue, EncDec.Encrypt(supportExpirationDate, true, LicensingConstants.EncDecRenmeMexSecretKey));
            }
        }

        /// <summary>
        /// Swaps the current and previous support-expiration values when the argument is non-null
        /// and a current value exists. The argument's content is never written; it only decides
        /// whether the swap happens.
        /// </summary>
        public static void RollbackSupportExpirationPeriod(RegistryKey registry, string previousSupportExpirationRecord)
        {
            var supportExpiration = registry.GetValue(LicensingConstants.SupportExpirationDateKeyValue);

            if (previousSupportExpirationRecord != null &&
                registry.GetValue(LicensingConstants.SupportExpirationDateKeyValue) != null)
            {
                registry.SetValue(LicensingConstants.SupportExpirationDateKeyValue, registry.GetValue(LicensingConstants.PreviousSupportExpirationDateKeyValue));
                registry.SetValue(LicensingConstants.PreviousSupportExpirationDateKeyValue, supportExpiration);
            }
        }

        private static string GetDecryptedLicenseValue(SoftwareTypes softwareType) =>
            GetLicenseVersionFromRecord(LicenseRegistryManager.GetLicenseRegistryRecord(softwareType));

        /// <summary>
        /// Returns raw text taken from the second '-' segment of the record; no decryption happens
        /// here. For example, "K-dataV18" gives "18". A record without '-' makes the index throw.
        /// </summary>
        private static string GetLicenseVersionFromRecord(string licenseRecord)
        {
            if (licenseRecord != null)
            {
                var encryptedLicenseValue = licenseRecord.Split('-')[1];

                if (encryptedLicenseValue.Contains('V'))
                    return encryptedLicenseValue.Split('V').LastOrDefault();
            }

            return null;
        }

        /// <summary>
        /// The server version is preferred and the client version is the fallback. Only the major
        /// part is parsed; for example, "17.3.1" gives 17.
        /// </summary>
        private static int AppVersion()
        {
            var appVersion = LicenseRegistryManager.GetServerVersion(false) ?? LicenseRegistryManager.GetClientVersion();
            return int.Parse(appVersion?.Split('.')?.FirstOrDefault());
        }

        /// <summary>
        /// Takes the major part of the earlier server version, so "17.3.1" gives 17; non-numeric
        /// text throws.
        /// </summary>
        private static int PreviousInstalledVersion(string previousServerVersion)
        {
            return int.Parse(previousServerVersion.Split('.').FirstOrDefault());
        }
    }
}
