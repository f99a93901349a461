/*
 * Downloads the client installer and reports its progress and outcome to a gateway server, and
 * also sends notifications, monitor lists and JSON requests there and checks internet
 * reachability. DownloadClientInstallerAsync attaches the completion and progress handlers, starts
 * a one-second timer and begins the download. The progress handler stores the latest percentage in
 * static state, Timer_Tick sends it to the gateway while it is above zero, and completion stops
 * the timer, sends the final percentage and a result notice, then calls ClientService.UpdateClient
 * on success. Gateway URIs come from the settings' HTTPS flag, IP and port, and every request
 * except the connectivity check carries a bearer token.
 */
namespace AldeLix.DraroLio.HttpManagement
{
    using Data_management;
    using Helpers;
    using log4net;
    using Zenlelin.Common.Domain.Enums;
    using Zenlelin.Common.Domain.Models.MonitorModels;
    using Zenlelin.Domain.Core.Constants.Desktop;
    using AldeLix.Constants;
    using AldeLix.Helpers;
    using AldeLix.Services.Auth;
    using AldeLix.Services.ClientControl;
    using AldeLix.Services.Singletones.SettingsService;
    using AldeLix.Walls.Helpers;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Reflection;
    using System.Text;
    using System.Threading.Tasks;

    public static class HttpManager
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Static, so it is shared by the download start, the completion handler and the failure
        /// path. StopTimer acts on whichever timer was created last.
        /// </summary>
        private static System.Timers.Timer _timer;

        /// <summary>
        /// Written by the progress handler and read by Timer_Tick and by completion. Because it
        /// starts at 0, Timer_Tick sends nothing until the first progress event arrives.
        /// </summary>
        private static int _currentPercentage = 0;

        /// <summary>
        /// Evaluated on every access, so each percentage report asks the helper again.
        /// </summary>
        private static string _localPhysicalAddress => PhysicalAddressHelper.GetLocalPhysicalAddress();

        /// <summary>
        /// source is only read when installerSource is Remote. For the server option it is ignored
        /// and the URI is built from settings.
        /// </summary>
        public static async Task DownloadClientInstallerAsync(string source, ClientInstallerSources installerSource)
        {
            Uri uri = null;

            if (installerSource == ClientInstallerSources.Remote)
            {
                // new Uri throws on a malformed or relative string. This happens before the try,
                // so such an exception goes to the caller.
                uri = new Uri(source);
            }
            else if (installerSource == ClientInstallerSources.RenmemexAPIServer)
            {
                string schema = SettingsService.Instance.Config.UseHttpsConnection ? "https" : "http";
                uri = new Uri($"{schema}://{SettingsService.Instance.Config.GatewayIp}:{SettingsService.Instance.Config.GatewayPort}" +
                    "/api/Client/ClientService/Download-client");
            }

            try
            {
                _logger.Info($"Start {uri} request, to get RenmeMex installation file stream.");

                // Headers, handler wiring, the start notification and the download start run on a
                // thread-pool thread. The awaited task ends once DownloadFileAsync has started,
                // and the file's completion is reported later through DownloadFileCompleted.
                await Task.Run(() =>
                {
                    using (var webClient = ClientBuilder.GetWebClient(SettingsService.Instance.Config.UseHttpsConnection))
                    {
                        webClient.Headers["User-Agent"] = GeneralConstants.UserAgentValue;
                        webClient.Headers["Authorization"] = "Bearer " + TokenManager.GetTokenOrThrowIfNull();
                        webClient.DownloadFileCompleted += DownloadFileCompleted();
                        webClient.DownloadProgressChanged += DownloadFileProgressChangedHandler();

                        // Wait blocks until the notice is sent. SendNotificationToWebClient
                        // rethrows failures, so a failed notice throws here and the download is
                        // never started.
                        SendNotificationToWebClient("Client starts download installer.", ApplicationNotificationTypes.Info).Wait();
                        _timer = new System.Timers.Timer();
                        _timer.Elapsed += new System.Timers.ElapsedEventHandler(Timer_Tick);
                        // 1000 ms, so progress goes to the gateway at most once per second rather
                        // than on every progress event.
                        _timer.Interval = 1000;
                        _timer.Start();

                        webClient.DownloadFileAsync(uri, DesktopConstants.UpdateClientInstallerPath);
                    }
                });
            }
            catch (Exception ex)
            {
                // StopTimer checks for null, so this is also correct when the failure came before
                // the timer was created.
                StopTimer();
                _logger.Error(ex.Message, ex);
                // This call can itself throw if the gateway is unreachable, and then the exception
                // leaves this method.
                SendNotificationToWebClient(ex.Message, ApplicationNotificationTypes.Error).Wait();
            }
        }

        /// <summary>
        /// WebClient raises this when the download ends, successfully or not. The final percentage
        /// is sent before the success notice so the web client sees the last value before the
        /// update begins.
        /// </summary>
        internal static void DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            StopTimer();

            if (e.Error == null)
            {
                SendNotificationWebClientWithUpdatePercentage(_currentPercentage).Wait();
                SendNotificationToWebClient("Client successfully downloaded installer.", ApplicationNotificationTypes.Success).Wait();
                ClientService.UpdateClient();
            }
            else
            {
                SendNotificationToWebClient(e.Error.Message, ApplicationNotificationTypes.Error).Wait();
            }
        }

        /// <summary>
        /// Same name as the handler above but with no parameters. It wraps that handler in a
        /// delegate for subscribing to DownloadFileCompleted.
        /// </summary>
        public static AsyncCompletedEventHandler DownloadFileCompleted()
        {
            return new AsyncCompletedEventHandler(DownloadFileCompleted);
        }

        internal static void DownloadFileProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Only records the value; sending it is left to Timer_Tick so the gateway is not
            // called for every event.
            _currentPercentage = e.ProgressPercentage;
        }

        public static DownloadProgressChangedEventHandler DownloadFileProgressChangedHandler()
        {
            return new DownloadProgressChangedEventHandler(DownloadFileProgressChanged);
        }

        /// <summary>
        /// The message and the numeric type go in the query string, and the form body is empty.
        /// Failures are logged and rethrown, so callers that use Wait receive them wrapped in an
        /// AggregateException.
        /// </summary>
        public static async Task SendNotificationToWebClient(string message, ApplicationNotificationTypes type)
        {
            string schema = SettingsService.Instance.Config.UseHttpsConnection ? "https" : "http";
            var uri = new Uri($"{schema}://{SettingsService.Instance.Config.GatewayIp}:{SettingsService.Instance.Config.GatewayPort}" +
                $"/api/Application/notify-user-with-message?message={message}&type={(int)type}");

            var _httpClient = ClientBuilder.TlsHttpClient();
            var request = new HttpRequestMessage(HttpMethod.Post, uri);
            var parameters = new Dictionary<string, string>();
            var encodedContent = new FormUrlEncodedContent(parameters);

            try
            {
                using (var content = new FormUrlEncodedContent(parameters))
                {
                    request.Content = content;
                    _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", TokenManager.GetTokenOrThrowIfNull());
                    var response = await _httpClient
                       .PostAsync(uri, encodedContent)
                       .ConfigureAwait(false);
                    // A non-success status code throws here and is handled by the catch below.
                    response.EnsureSuccessStatusCode();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Serializes model as JSON and posts it to any absolute URI using a new HttpClient. Send
        /// exceptions are logged and reported as an error notification instead of being rethrown,
        /// and the response status is not inspected.
        /// </summary>
        public static async Task SendRequestToWebClient<TRequest>(string requestUri, TRequest model)
        {
            var jsonPayload = JsonConvert.SerializeObject(model);

            using (var httpClient = new HttpClient())
            {
                var request = new HttpRequestMessage()
                {
                    RequestUri = new Uri(requestUri),
                    Method = HttpMethod.Post,
                    Content = new StringContent(jsonPayload, Encoding.UTF8, "application/json")
                };

                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", TokenManager.GetTokenOrThrowIfNull());

                try
                {
                    await httpClient.SendAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                    SendNotificationToWebClient(ex.Message, ApplicationNotificationTypes.Error);
                }
            }
        }

        /// <summary>
        /// Same request pattern as SendNotificationToWebClient. It adds the local physical address
        /// so the gateway can tell which client the percentage belongs to.
        /// </summary>
        public static async Task SendNotificationWebClientWithUpdatePercentage(int percentage)
        {
            string schema = SettingsService.Instance.Config.UseHttpsConnection ? "https" : "http";
            var uri = new Uri($"{schema}://{SettingsService.Instance.Config.GatewayIp}:{SettingsService.Instance.Config.GatewayPort}" +
                $"/api/Client/ClientService/notify-web-client-with-update-percentage?macAddress={_localPhysicalAddress}&percentage={percentage}");

            var _httpClient = ClientBuilder.TlsHttpClient();
            var request = new HttpRequestMessage(HttpMethod.Post, uri);
            var parameters = new Dictionary<string, string>();
            var encodedContent = new FormUrlEncodedContent(parameters);

            try
            {
                using (var content = new FormUrlEncodedContent(parameters))
                {
                    request.Content = content;
                    _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", TokenManager.GetTokenOrThrowIfNull());
                    var response = await _httpClient.PostAsync(uri, encodedContent)
                       .ConfigureAwait(false);
                    response.EnsureSuccessStatusCode();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Sends a HEAD request to each listed site in order, with a 3000 ms timeout each. It
        /// returns true at the first 200 OK. Any other status or any exception moves on to the next
        /// site, and false means none answered OK.
        /// </summary>
        public static bool CheckForInternetConnection()
        {
            try
            {
                string[] urlsToTestConnectivity = {
                "https://google.com",
                "https://microsoft.com",
                "https://status.example",
                "https://cloudflare.com",
                "https://bing.com"
                };

                foreach (var url in urlsToTestConnectivity)
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                    request.Method = "HEAD";
                    request.Timeout = 3000;

                    try
                    {
                        using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                        {
                            if (response.StatusCode == HttpStatusCode.OK)
                            {
                                return true;
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Posts the monitor list as JSON to the gateway. Exceptions from serialization, the token
        /// lookup or the post propagate to the caller.
        /// </summary>
        public static async Task AddActualMonitorsRequest(IEnumerable<AddActualMonitorsInput> input)
        {
            string schema = SettingsService.Instance.Config.UseHttpsConnection ? "https" : "http";
            var uri = new Uri($"{schema}://{SettingsService.Instance.Config.GatewayIp}:{SettingsService.Instance.Config.GatewayPort}" +
                "/api/Monitor/add-actual-monitors");

            using (var httpClient = ClientBuilder.TlsHttpClient())
            {
                var jsonData = JsonConvert.SerializeObject(input);
                var data = new StringContent(jsonData, Encoding.UTF8, "application/json");
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", TokenManager.GetTokenOrThrowIfNull());
                var response = await httpClient.PostAsync(uri, data);
                string result = response.Content.ReadAsStringAsync().Result;
            }
        }

        /// <summary>
        /// The timer calls this on a thread-pool thread. As an async void handler it cannot pass
        /// exceptions to a caller, so send failures are logged and the tick ends.
        /// </summary>
        private static async void Timer_Tick(object sender, EventArgs e)
        {
            if (_currentPercentage > 0)
            {
                try
                {
                    await SendNotificationWebClientWithUpdatePercentage(_currentPercentage);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// Stops the timer without disposing it. The null check covers completion or failure before
        /// any download has created a timer.
        /// </summary>
        private static void StopTimer()
        {
            if (_timer != null)
            {
                _timer.Stop();
                _timer.Enabled = false;
            }
        }
    }
}
