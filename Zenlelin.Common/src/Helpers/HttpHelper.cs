/*
 * Answers two reachability questions synchronously and returns false instead of throwing.
 * CheckInternetConnection sends one ICMP echo to a fixed public host, and CanOpenUrl issues an
 * HTTP GET. Any exception in either method is logged through the shared class logger before false
 * is returned.
 */
using log4net;
using System;
using System.Net.Http;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Reflection;

namespace Zenlelin.Common.Helpers
{
    public static class HttpHelper
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static bool CheckInternetConnection()
        {
            try
            {
                // This sends one echo with a 32-byte zero payload and a 1000 ms timeout. A timeout
                // comes back as a non-Success status rather than an exception, so it also yields
                // false.
                Ping pingSender = new Ping();
                string host = "google.com";
                byte[] buffer = new byte[32];
                int timeout = 1000;
                PingOptions pingOptions = new PingOptions();

                return pingSender.Send(host, timeout, buffer, pingOptions).Status == IPStatus.Success ? true : false;
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// True when a GET of the url answers with a success status.
        /// </summary>
        public static bool CanOpenUrl(string url)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    // GetResult blocks the calling thread until the response arrives. A 404 or 500
                    // gives false through IsSuccessStatusCode, while DNS or connection failures
                    // throw and end in the catch block.
                    return client.GetAsync(url).GetAwaiter().GetResult().IsSuccessStatusCode;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                return false;
            }
        }
    }
}
