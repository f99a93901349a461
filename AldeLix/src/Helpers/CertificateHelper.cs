/*
 * Locates the client certificate in the local machine's personal store by subject name and
 * attaches it to HTTP handlers for mutual TLS. It also compares certificate hashes with a stored
 * thumbprint.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using AldeLix.Constants;
using AldeLix.Services.Singletones.SettingsService;

namespace AldeLix.Helpers
{
    public static class CertificateHelper
    {
        public static WebRequestHandler ClientCertificateHandler()
        {
            var handler = new WebRequestHandler
            {
                ClientCertificateOptions = ClientCertificateOption.Manual
            };

            var certificate = GetClientCertificate();
            if (certificate != null)
                try
                {
                    // The certificate is attached only when its private key can be read. An
                    // exception while reading PrivateKey is swallowed, and the handler is returned
                    // without a certificate.
                    if (certificate.PrivateKey != null)
                    {
                        handler.ClientCertificates.Add(certificate);
                        handler.AuthenticationLevel = System.Net.Security.AuthenticationLevel.MutualAuthRequired;
                    }
                }
                catch
                {
                }

            // This sets the process-wide protocol list on every call, which affects all later
            // ServicePointManager connections.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            return handler;
        }

        public static X509Certificate2 GetClientCertificate()
        {
            var certStore = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            certStore.Open(OpenFlags.ReadOnly);

            X509Certificate2 zenlelinCert = null;
            var certCollection = certStore.Certificates;
            // validOnly false also matches expired or untrusted certificates. With several matches
            // the first is taken; with none the result is null.
            var foundCertCollection = certCollection.Find(X509FindType.FindBySubjectName, @"*.vendor.example", false);
            if (foundCertCollection.Count > 0) zenlelinCert = foundCertCollection[0];
            certStore.Close();

            return zenlelinCert;
        }

        public static string GetCertificateThumbprint(X509Certificate X509certificate)
        {
            // GetCertHash gives the SHA-1 hash; bytes AB 01 become "AB-01" and then "AB01".
            return BitConverter.ToString(X509certificate.GetCertHash()).Replace("-", "");
        }

        public static bool ValidateCertificateThumbprint(X509Certificate X509certificate)
        {
            // The match is an exact, case-sensitive comparison, and a mismatch throws instead of
            // returning false.
            if (GetCertificateThumbprint(X509certificate) == GeneralConstants.CertificateThumbprint)
                return true;
            throw new Exception();
        }
    }
}
