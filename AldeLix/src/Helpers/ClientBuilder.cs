/*
 * Creates HTTP and web clients that present the local client certificate when a secure connection
 * is used.
 */
using System.Net;
using System.Net.Http;
using AldeLix.Services.Singletones.SettingsService;

namespace AldeLix.Helpers
{
    public static class ClientBuilder
    {
        public static HttpClient TlsHttpClient()
        {
            // Passing true lets the client dispose the handler it owns. Building the handler also
            // resets the global TLS protocol list.
            var httpClient = SettingsService.Instance.Config.UseHttpsConnection 
                ? new HttpClient(CertificateHelper.ClientCertificateHandler(), true) 
                : new HttpClient();

            return httpClient;
        }

        public static WebClient GetWebClient(bool isUrlSecured)
        {
            return isUrlSecured ? new SecuredWebClient() : new WebClient();
        }
    }

    public class SecuredWebClient : WebClient
    {
        /// <summary>
        /// Every request sets the process-wide Expect100Continue and restricts SecurityProtocol to
        /// TLS 1.2, replacing the TLS 1.1/1.2 list set by CertificateHelper. It also reloads the
        /// certificate from the store.
        /// </summary>
        protected override WebRequest GetWebRequest(System.Uri address)
        {
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            var request = (HttpWebRequest) base.GetWebRequest(address);

            var certificate = CertificateHelper.GetClientCertificate();
            if (certificate != null)
                try
                {
                    if (certificate.PrivateKey != null)
                    {
                        request.ClientCertificates.Add(certificate);
                    }
                }
                catch
                {
                }

            return request;
        }
    }
}
