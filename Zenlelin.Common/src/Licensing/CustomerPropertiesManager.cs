/*
 * Loads and saves a CustomerProperties object at a file path through SSHUtilities. Load starts
 * from a fresh default instance and logs any exception from SSHUtilities.Load, so a failed load
 * returns that default object instead of throwing. SaveEncrypted passes the object, path, key and
 * FIPS flag straight to SSHUtilities.EncryptedSave with no handling of its own.
 */
using log4net;
using System;
using System.Reflection;
using Zenlelin.Common.Domain.Models.Licensing;
using Zenlelin.Common.Encryption;

namespace Zenlelin.Common.Licensing
{
    public class CustomerPropertiesManager
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static CustomerProperties Load(string path)
        {
            var customerProperties = new CustomerProperties();

            try
            {
                customerProperties = (CustomerProperties)SSHUtilities.Load(customerProperties, path);
            }
            catch (Exception e)
            {
                log.Error("InitLicense error. Probably old or unsupported XML file.", e);
                log.Info("Trying to load legacy license type.");
            }

            return customerProperties;
        }

        public static void SaveEncrypted(CustomerProperties customerProperties, string path, string secretKey, bool isFIPS = true)
        {
            SSHUtilities.EncryptedSave(customerProperties, path, secretKey, isFIPS);
        }
    }
}
