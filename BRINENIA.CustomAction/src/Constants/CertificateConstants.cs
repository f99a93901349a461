/*
 * Holds the client certificate path template and the wildcard certificate name that the browser
 * certificate policy matches.
 */
namespace BRINENIA.CustomAction.Constants
{
    public class CertificateConstants
    {
        public static readonly string ClientCertificateFile = "{0}Monitors AnyWhere\\Common\\ClientCertificate.pfx";
        public static readonly string CertificateName = "*.service.example";
    }
}
