using System;

namespace BRINENIA.WPFWizard.Helpers
{
    public static class TcpConfigHelper
    {
        /// <summary>
        /// True when the address is a host name rather than an IPv4 or IPv6 address, e.g.
        /// "signage.example.org" but not "192.168.1.5" or "fe80::1".
        /// </summary>
        public static bool IsCustomDomainName(string address)
        {
            return Uri.CheckHostName(address) == UriHostNameType.Dns;
        }
    }
}
