/*
 * Manages the product certificate and the browser policy entries tied to it during install and
 * uninstall. One action generates a self-signed certificate file and adds it to the machine Root
 * store. Another imports a PFX into the personal stores of the machine and the current user, then
 * deletes the file. A removal action strips certificates matching the certificate name from those
 * stores. Two more actions add or delete one string value under the Edge and Chrome policy keys in
 * HKLM. Every public action logs exceptions and returns Success, so none of them fails the
 * install.
 */
using Microsoft.Deployment.WindowsInstaller;
using BRINENIA.CustomAction.Constants;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32;

namespace BRINENIA.CustomAction.CustomActions
{
    public static class CertificateCustomAction
    {
        [CustomAction]
        public static ActionResult ConfigureCertificateExport(Session session)
        {
            // Both values come from CustomActionData rather than session properties, so the
            // installer must pass CertificatePassword and InstallFolder in this action's data
            // string, as deferred actions require.
            var passwordIfCertCreated = session.CustomActionData["CertificatePassword"];
            var installFolder = session.CustomActionData["InstallFolder"];
            try
            {
                string certificateClientPath = Path.Combine(string.Format(ClientConstants.ClientDirectoryPath, installFolder), "certificate.pfx");
                string certificateCommonPath = Path.Combine(string.Format(ConfigsConstants.BrineNiaDataCommonPath, installFolder), "certificate.pfx");
                if (!File.Exists(certificateClientPath) && !File.Exists(certificateCommonPath))
                {
                    session.Log("ConfigureCertificateToBeExported certificate file does not exists");
                    return ActionResult.Success;
                }
                // The client folder copy wins when both files exist. MachineKeySet with
                // PersistKeySet keeps the private key in the machine key store beyond this object,
                // which matters because both PFX files are deleted below.
                var certFile = File.Exists(certificateClientPath) ? new X509Certificate2(certificateClientPath, passwordIfCertCreated, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet) 
                    : new X509Certificate2(certificateCommonPath, passwordIfCertCreated, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet);
                X509Store storeLocalMachine = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                storeLocalMachine.Open(OpenFlags.ReadWrite);
                storeLocalMachine.Add(certFile);
                storeLocalMachine.Close();
                X509Store storeCurrentUser = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                storeCurrentUser.Open(OpenFlags.ReadWrite);
                storeCurrentUser.Add(certFile);
                storeCurrentUser.Close();
                // Both copies are deleted, not only the one imported. An exception earlier in the
                // block skips these deletes and leaves the files in place.
                if (File.Exists(certificateCommonPath))
                {
                    File.Delete(certificateCommonPath);
                }
                if (File.Exists(certificateClientPath))
                {
                    File.Delete(certificateClientPath);
                }
            }
            catch (Exception exception)
            {
                session.Log("ConfigureCertificateToBeExported error: " + exception.StackTrace);
            }

            return ActionResult.Success;
        }

        [CustomAction]
        public static ActionResult RemoveCertificateConfigurations(Session session)
        {
            try
            {
                // All three stores share one try block, so an exception in one store skips the
                // stores after it.
                RemovCertificatesFromStore(StoreName.My, StoreLocation.LocalMachine);
                RemovCertificatesFromStore(StoreName.Root, StoreLocation.LocalMachine);
                RemovCertificatesFromStore(StoreName.My, StoreLocation.CurrentUser);
            }
            catch (Exception exception)
            {
                session.Log("RemoveCertificateConfigurations error: " + exception.StackTrace);
            }

            return ActionResult.Success;
        }

        [CustomAction]
        public static ActionResult ConfigureBrowsersCertificatePrompt(Session session)
        {
            try
            {
                ConfigureBrowserCertificates(session, ConfigsConstants.EdgePolicyRegistryPath);
                ConfigureBrowserCertificates(session, ConfigsConstants.ChromePolicyRegistryPath);
            }
            catch (Exception exception)
            {
                session.Log("ConfigureBrowsersForCertificate error: " + exception.StackTrace);
            }

            return ActionResult.Success;
        }

        [CustomAction]
        public static ActionResult RemoveBrowsersCertificatePolicy(Session session)
        {
            try
            {
                // RemoveBrowserCertificatesPolicy has no try block of its own, so an exception on
                // the Edge key skips the Chrome key.
                RemoveBrowserCertificatesPolicy(session, ConfigsConstants.EdgePolicyRegistryPath);
                RemoveBrowserCertificatesPolicy(session, ConfigsConstants.ChromePolicyRegistryPath);
            }
            catch (Exception exception)
            {
                session.Log("RemoveBrowsersCertificateConfigurations error: " + exception.StackTrace);
            }

            return ActionResult.Success;
        }

        [CustomAction]
        public static ActionResult ConfigureClientSelfSignedCertificate(Session session)
        {
            try
            {
                var installFolder = session["INSTALL_FOLDER"];
                //create and import self signed certificate
                if (!File.Exists(string.Format(CertificateConstants.ClientCertificateFile, installFolder)))
                {
                    // The whole block runs only when the certificate file is missing, so an
                    // existing file is never regenerated or re-added to the store.
                    using (var rsa = RSA.Create(2048))
                    {
                        var certificateRequest = new CertificateRequest(
                            "CN=" + CertificateConstants.CertificateName,
                            rsa,
                            HashAlgorithmName.SHA256,
                            RSASignaturePadding.Pkcs1);

                        // Valid from one day before now, so the certificate is already valid when
                        // created, and it lasts a thousand years.
                        var cert = certificateRequest.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1000));
                        // Exported as a PFX with no password, which is why it is reloaded below
                        // with an empty password.
                        File.WriteAllBytes(string.Format(CertificateConstants.ClientCertificateFile, installFolder), cert.Export(X509ContentType.Pfx));
                        // Reloads the certificate from the file just written and adds that copy to
                        // the local machine Root store, where it is trusted machine-wide.
                        cert = new X509Certificate2(string.Format(CertificateConstants.ClientCertificateFile, installFolder), "", X509KeyStorageFlags.Exportable);
                        using (X509Store store = new X509Store(StoreName.Root, StoreLocation.LocalMachine))
                        {
                            store.Open(OpenFlags.ReadWrite);
                            store.Add(cert);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                session.Log($"ConfigureClientSelfSignedCertificate error: {exception}");
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Makes sure the policy key holds BrowserPatternRegistrySettings exactly once. It returns
        /// early if any value already has that data. Otherwise it writes the value under the
        /// smallest positive number not yet used as a value name. Example: with names "1", "2" and
        /// "4", valueIndex goes 1, 2, 3 and the value is written as "3". Errors are logged here and
        /// not passed to the caller.
        /// </summary>
        private static void ConfigureBrowserCertificates(Session session, string browserPoliciesRegistryPath)
        {
            try
            {
                var registryKey = Registry.LocalMachine.OpenSubKey(browserPoliciesRegistryPath, true);
                if (registryKey == null)
                {
                    // The key returned by CreateSubKey is not kept; the key is opened again for
                    // writing.
                    Registry.LocalMachine.CreateSubKey(browserPoliciesRegistryPath, true);
                    registryKey = Registry.LocalMachine.OpenSubKey(browserPoliciesRegistryPath, true);
                }

                var asciiValueNames = registryKey?.GetValueNames();
                foreach (var valueName in asciiValueNames)
                {
                    var ascii = registryKey?.GetValue(valueName);
                    if (ascii != null && ascii.ToString() == ConfigsConstants.BrowserPatternRegistrySettings)
                    {
                        registryKey?.Close();
                        return;
                    }
                }
                int valueIndex = 1;
                while (Array.Exists(asciiValueNames, name => name == valueIndex.ToString())) valueIndex++;
                var resultValueName = valueIndex.ToString();
                registryKey?.SetValue(resultValueName, ConfigsConstants.BrowserPatternRegistrySettings, RegistryValueKind.String);
                registryKey?.Close();
            }
            catch (Exception exception)
            {
                session.Log("ConfigureBrowserCertificates " + browserPoliciesRegistryPath + " error: " + exception.StackTrace);
            }
        }

        /// <summary>
        /// Deletes only the first value whose data equals the pattern and then stops. A missing key
        /// returns without doing anything.
        /// </summary>
        private static void RemoveBrowserCertificatesPolicy(Session session, string browserPoliciesRegistryPath)
        {
            var edgePolicyKey = Registry.LocalMachine.OpenSubKey(browserPoliciesRegistryPath, true);
            if (edgePolicyKey == null)
            {
                return;
            }

            var asciiValueNames = edgePolicyKey.GetValueNames();
            foreach (var valueName in asciiValueNames)
            {
                var ascii = edgePolicyKey.GetValue(valueName);
                if (ascii != null && ascii.ToString() == ConfigsConstants.BrowserPatternRegistrySettings)
                {
                    edgePolicyKey.DeleteValue(valueName);
                    edgePolicyKey.Close();
                    return;
                }
            }
            edgePolicyKey.Close();
        }

        /// <summary>
        /// Removes every certificate in the store whose subject name matches
        /// CertificateConstants.CertificateName, including invalid ones because of the false
        /// argument. The store is left unchanged when nothing matches.
        /// </summary>
        private static void RemovCertificatesFromStore(StoreName storeName, StoreLocation storeLocation)
        {
            var store = new X509Store(storeName, storeLocation);
            store.Open(OpenFlags.ReadWrite);

            var certificates = store.Certificates.Find(X509FindType.FindBySubjectName, CertificateConstants.CertificateName, false);

            if (certificates.Count > 0)
            {
                store.RemoveRange(certificates);
            }

            store.Close();
        }
    }
}
