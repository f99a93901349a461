/*
 * Sends data to a gateway server and fetches data from it for this desktop client, using WebClient
 * for downloads and a TLS-configured HttpClient for posts. Most methods read a bearer token from a
 * new TokenManager and throw UnauthorizedResponseException if it is null. They then send one
 * request and turn 401 and 500 replies into UnauthorizedResponseException and
 * InternalServerErrorException. WebExceptions go through WebLoggerError, which rethrows some as
 * typed exceptions and only logs the rest, so those calls return normally. Downloads are kept
 * inside their target folder by IsPathInsideDirectory. A static flag shared by
 * SendNotificationPackageAsync and ShowExpiredLicenseMessage stops the expired-license box from
 * reappearing until a send gets past the 423 check.
 */
using log4net;
using AldeLix.Constants;
using AldeLix.Helpers;
using AldeLix.DraroLio.ScreenManager;
using AldeLix.DraroLio.Util;
using AldeLix.Services.Auth;
using AldeLix.Services.Singletones.SettingsService;
using AldeLix.DraroLio.Info_classes;
using AldeLix.DraroLio.Util.Exceptions;
using AldeLix.Walls.Helpers;
using Zenlelin.Domain.Core.Constants.Desktop;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.Enumerations;
using Zenlelin.Domain.Core.RealtimeInteraction.LocalDataModels;
using Zenlelin.Domain.Core.RealtimeInteraction.Notifications;
using Zenlelin.Domain.Core.RealtimeInteraction.ReceivedDataModels;
using Zenlelin.Domain.Core.ViewModels.MachineViewModels;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using AldeLix.Services.UIworkers;
using System.IO.Compression;
using System.Windows.Forms;
using Zenlelin.Common.Domain.Constants.Licensing;
using Newtonsoft.Json.Serialization;

namespace AldeLix.Services.Singletones
{
    /// <summary>
    /// All members are static, so every caller shares the logger, the license flag and the token
    /// lookup. Each call creates and disposes its own web client or HttpClient.
    /// </summary>
    public class ServerInteractionProvider
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Set when the expired-license box is shown and cleared only after a notification package
        /// send gets past the 423 check. While it is true, further 423 replies show nothing.
        /// </summary>
        private static bool _licenseExpiredMessageShown = false;

        /// <summary>
        /// Window message passed to SendMessage by CloseMessageBox to ask the found window to
        /// close.
        /// </summary>
        private const uint WM_CLOSE = 0x0010;

        /// <summary>
        /// Win32 lookup of a top-level window by class name and/or caption. CloseMessageBox passes
        /// null for the class, so only the caption is matched.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        /// <summary>
        /// Win32 call that delivers a message to a window handle and waits for it to be processed.
        /// Here it is used only with WM_CLOSE.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Rebuilt on every read, and a single method reads it several times: for the request URI,
        /// for BaseAddress, and to pick an https client when the string contains "https".
        /// </summary>
        public static string ServerUrl => BaseGatewayUriBuilder.Build();

        /// <summary>
        /// Downloads every file referenced by a playlist item into the playlist data folder. Files
        /// come from each link that has a File and from the RSS config file, if any. A file whose
        /// name resolves outside the folder is skipped with a log entry. A typed exception rethrown
        /// by WebLoggerError stops the remaining downloads.
        /// </summary>
        public static void FetchFileFromServer(PlaylistItem item)
        {
            var fileDirectory = DirectoryHelper.GetPlaylistDataFilesPath();
            // The folder must exist before any DownloadFile call, because the private overload
            // writes straight into it.
            DirectoryHelper.EnsurePath(fileDirectory);
            // No braces follow this if: it guards the whole foreach, so a null link list skips
            // only the loop and the RSS file is still checked below.
            if (item.PlaylistItemLinks != null)
            foreach (var link in item.PlaylistItemLinks)
            {
                // Links without File metadata are skipped. The local name comes from
                // File.FileName, while the server id comes from the link's own FileId.
                if (link.File != null)
                {
                    FetchFileFromServer(fileDirectory, link.File.FileName, link.FileId);
                }
            }

            // The null-conditional makes a missing RssConfigs and a config without a file both
            // skip this download.
            if (item.RssConfigs?.File != null)
            {
                FetchFileFromServer(fileDirectory, item.RssConfigs.File.FileName, item.RssConfigs.FileId);
            }
        }

        /// <summary>
        /// Downloads this machine's sync package, identified by its local physical address, with
        /// retries. Returns null if no gateway IP is configured, if every attempt failed with a
        /// WebException that WebLoggerError did not rethrow, or if the body is "[]". Throws if the
        /// token is missing, on typed failures raised by WebLoggerError, and on any other
        /// exception.
        /// </summary>
        public static MachineSynchPackage SynchMachineWithServer()
        {
            // Without a gateway IP there is nowhere to connect, so the method returns null before
            // showing a notification or touching the token.
            if (string.IsNullOrEmpty(SettingsService.SettingsService.Instance.Config.GatewayIp))
                return null;

            // Shows the configured IP and port in the tray balloon. The 3 is the display timeout
            // passed to the tray service.
            TrayIconService.Instance.ShowNotification("Connecting with server", $"{SettingsService.SettingsService.Instance.Config.GatewayIp}:{SettingsService.SettingsService.Instance.Config.GatewayPort}", 3,
                ToolTipIcon.Info);

            var token = new TokenManager().Token;
            if (token == null)
            {
                _logger.Error("Unauthorized exception because of missing token");
                throw new UnauthorizedResponseException(ExceptionMessagesDesktopConstants.MissingToken);
            }

            string responceStr = null;
            // The server identifies the machine by the physical address in the URL path, so the
            // same machine always asks for the same resource.
            var remoteUri = ServerUrl + "/api/Machine/GetSynchDataAsync/" + PhysicalAddressHelper.GetLocalPhysicalAddress();

            int attempt = 0;
            bool success = false;

            // Only WebExceptions that WebLoggerError returns from lead to another attempt.
            // Unauthorized, 500, connect and name-resolution failures are thrown from inside the
            // catch and leave the loop at once. Example with MaxAttemptsToGetMachineData = 3 and a
            // receive failure each time: attempts 0, 1 and 2 each log and sleep, then the loop
            // ends with responceStr still null and the method returns null.
            while (attempt < GeneralConstants.MaxAttemptsToGetMachineData && !success)
            {
                try
                {
                    using (var web = ClientBuilder.GetWebClient(ServerUrl.Contains("https")))
                    {
                        // Sends a fixed browser-style User-Agent string with each sync request.
                        web.Headers["User-Agent"] = "Mozilla/5.0 (Windows; U; MSIE 9.0; Windows NT 9.0; en-US)";
                        web.Headers["Authorization"] = "Bearer " + token;
                        // Makes DownloadString decode the body as UTF-8 before it reaches the JSON
                        // deserializer.
                        web.Encoding = Encoding.UTF8;
                        responceStr = web.DownloadString(new Uri(remoteUri));
                    }

                    // Reached only after DownloadString returns, so success means a body was
                    // received, even an empty one.
                    success = true;
                }
                catch (WebException webEx)
                {
                    // The logged attempt number is zero-based and is increased only after logging.
                    _logger.Error($"Error on SynchMachineWithServer attempt {attempt}");
                    WebLoggerError(webEx);
                    attempt++;

                    // The sleep also follows the last failed attempt, so a full run of failures
                    // costs MaxAttempts × wait time before returning null.
                    System.Threading.Thread.Sleep(GeneralConstants.TimeToWaitOnEachAttemptToGetMachineDataInMiliseconds);
                }
                catch (Exception ex)
                {
                    // Any non-web failure, including a bad URI, is logged and rethrown with no
                    // retry.
                    _logger.Error("Something gone wrong while synch with server. Exception details: " + ex);
                    throw ex;
                }
            }

            // The server's empty JSON array counts as "no data", the same as no response, and
            // leads to the null return below.
            if (responceStr != null && responceStr != "[]")
                return JsonConvert.DeserializeObject<MachineSynchPackage>(responceStr);
            else
                _logger.Error("SynchMachineWithServer - empty result from url: " + remoteUri);


            return null;
        }

        /// <summary>
        /// Single-attempt GET of one playlist by numeric id. Returns null when WebLoggerError only
        /// logs the web failure or when the body is null or "[]". Otherwise the body is
        /// deserialized as a Playlist.
        /// </summary>
        public static Playlist GetPlaylistById(int id)
        {
            var token = new TokenManager().Token;
            if (token == null)
            {
                _logger.Error("Unauthorized exception because of missing token");
                throw new UnauthorizedResponseException(ExceptionMessagesDesktopConstants.MissingToken);
            }

            string responceStr = null;
            // The id is appended as a path segment, e.g. id 42 gives ServerUrl +
            // "/api/Playlist/42".
            var remoteUri = ServerUrl + "/api/Playlist/" + id;
            try
            {
                using (var web = ClientBuilder.GetWebClient(ServerUrl.Contains("https")))
                {
                    web.Headers["User-Agent"] = "Mozilla/5.0 (Windows; U; MSIE 9.0; Windows NT 9.0; en-US)";
                    web.Headers["Authorization"] = "Bearer " + token;
                    // No Encoding is set here, so the WebClient's default decoding applies, unlike
                    // the sync call above.
                    responceStr = web.DownloadString(new Uri(remoteUri));
                }
            }
            catch (WebException webEx)
            {
                WebLoggerError(webEx);
            }
            catch (Exception ex)
            {
                _logger.Error("Something gone wrong while synch with server. Exception details: " + ex);
                throw ex;
            }

            if (responceStr != null && responceStr != "[]")
                return JsonConvert.DeserializeObject<Playlist>(responceStr);
            else
                _logger.Error("SynchMachineWithServer - empty result from url: " + remoteUri);


            return null;
        }

        /// <summary>
        /// POSTs with no body to tell the server that a device with the given address is connected.
        /// The address is concatenated into the query string as given. Only 401 and 500 replies
        /// raise exceptions; any other failure status is logged and the task completes normally.
        /// </summary>
        public static async Task NotifyWebClientWithConnectedDeviceAsync(string machineAddress)
        {
            var token = new TokenManager().Token;
            if (token == null)
            {
                _logger.Error("Unauthorized exception because of missing token");
                throw new UnauthorizedResponseException(ExceptionMessagesDesktopConstants.MissingToken);
            }

            var remoteUri = ServerUrl + "/api/Client/ClientService/notify-web-client-with-connected-device?machineAddress=" + machineAddress;

            var request = new HttpRequestMessage() { RequestUri = new Uri(remoteUri), Method = HttpMethod.Post };
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

            try
            {
                HttpResponseMessage response;
                using (var client = ClientBuilder.TlsHttpClient())
                {
                    // BaseAddress is set, but the request already carries an absolute URI built
                    // from ServerUrl.
                    client.BaseAddress = new Uri(ServerUrl);

                    response = await client.SendAsync(request);
                    // The request is disposed only after SendAsync completes; if SendAsync throws,
                    // this line is skipped.
                    request.Dispose();
                }

                // A failed status other than 401 or 500, for example 404, is only logged and the
                // method returns without error.
                if (!response.IsSuccessStatusCode)
                {
                    _logger.Error("Request ended with error response: " + response);
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        _logger.Error("Unauthorized response when NotifyWebClientWithConnectedDevice request");
                        throw new UnauthorizedResponseException("Unauthorized access while sending local data package");
                    }
                    else if (response.StatusCode == HttpStatusCode.InternalServerError)
                        throw new InternalServerErrorException(ExceptionMessagesDesktopConstants.InternalServerErrorWhileNotifyWebClientWithConnectedDevice);
                }
            }
            catch (WebException webEx)
            {
                WebLoggerError(webEx);
            }
            catch (Exception ex)
            {
                _logger.Error("Something gone wrong while sending local data package. Exception details: " + ex);
                throw ex;
            }
        }

        /// <summary>
        /// Posts the caller-supplied content to the GetMachineData endpoint for the given context
        /// id. The response body is never read, so nothing comes back to the caller. Error handling
        /// matches the other post methods: 401 and 500 throw, other failures are logged.
        /// </summary>
        public static async Task GetMachineData(StringContent content, string contextid)
        {
            var token = new TokenManager().Token;
            if (token == null)
            {
                _logger.Error("Unauthorized exception because of missing token");
                throw new UnauthorizedResponseException(ExceptionMessagesDesktopConstants.MissingToken);
            }

            // The context id is appended to the path unescaped, and the caller's StringContent
            // becomes the request body.
            var request = new HttpRequestMessage() { RequestUri = new Uri(ServerUrl + $"/api/Client/ClientService/GetMachineData/" + contextid), Method = HttpMethod.Post, Content = content };
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

            try
            {
                HttpResponseMessage response;
                using (var client = ClientBuilder.TlsHttpClient())
                {
                    client.BaseAddress = new Uri(ServerUrl);

                    response = await client.SendAsync(request);
                    request.Dispose();
                }

                if (!response.IsSuccessStatusCode)
                {
                    _logger.Error("Request ended with error response: " + response);
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        _logger.Error("Unauthorized response when SendLocalDataAsync request");
                        throw new UnauthorizedResponseException("Unauthorized access while sending local data package");
                    }
                    else if (response.StatusCode == HttpStatusCode.InternalServerError)
                        throw new InternalServerErrorException(ExceptionMessagesDesktopConstants.InternalServerErrorWhileSendingLocalDataPackage);
                }
            }
            catch (WebException webEx)
            {
                WebLoggerError(webEx);
            }
            catch (Exception ex)
            {
                _logger.Error("Something gone wrong while sending local data package. Exception details: " + ex);
                throw ex;
            }
        }

        /// <summary>
        /// Posts caller-supplied content to the GetScheduleData endpoint for the given context id
        /// and ignores the response body. The 401 and 500 checks mirror SendLocalDataAsync.
        /// </summary>
        public static async Task GetScheduleData(StringContent content, string contextId)
        {
            var token = new TokenManager().Token;
            if (token == null)
            {
                _logger.Error("Unauthorized exception because of missing token");
                throw new UnauthorizedResponseException(ExceptionMessagesDesktopConstants.MissingToken);
            }

            var request = new HttpRequestMessage() { RequestUri = new Uri(ServerUrl + $"/api/Client/ClientService/GetScheduleData/{contextId}"), Method = HttpMethod.Post, Content = content };
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

            try
            {
                HttpResponseMessage response;
                using (var client = ClientBuilder.TlsHttpClient())
                {
                    client.BaseAddress = new Uri(ServerUrl);

                    response = await client.SendAsync(request);
                    request.Dispose();
                }

                if (!response.IsSuccessStatusCode)
                {
                    _logger.Error("Request ended with error response: " + response);
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        _logger.Error("Unauthorized response when SendLocalDataAsync request");
                        throw new UnauthorizedResponseException(ExceptionMessagesDesktopConstants.UnauthorizedAccessWhileSendingLocalDataPackage);
                    }
                    else if (response.StatusCode == HttpStatusCode.InternalServerError)
                        throw new InternalServerErrorException(ExceptionMessagesDesktopConstants.InternalServerErrorWhileSendingLocalDataPackage);
                }
            }
            catch (WebException webEx)
            {
                WebLoggerError(webEx);
            }
            catch (Exception ex)
            {
                _logger.Error("Something gone wrong while sending local data package. Exception details: " + ex);
                throw ex;
            }
        }

        /// <summary>
        /// Serializes the whole Machine object to JSON and posts it to the monitor registration
        /// endpoint. The reply is checked only for 401 and 500.
        /// </summary>
        public static async Task RegisterNewMonitorsAsync(Machine machine)
        {
            var token = new TokenManager().Token;
            if (token == null)
            {
                _logger.Error("Unauthorized exception because of missing token");
                throw new UnauthorizedResponseException(ExceptionMessagesDesktopConstants.MissingToken);
            }

            // The entire Machine graph is serialized, so everything Json.NET can reach on it is
            // sent.
            var content = new StringContent(JsonConvert.SerializeObject(machine), Encoding.UTF8, "application/json");

            var request = new HttpRequestMessage() { RequestUri = new Uri(ServerUrl + $"/api/Monitor/RegisterMonitors"), Method = HttpMethod.Post, Content = content };
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

            try
            {
                HttpResponseMessage response;
                using (var client = ClientBuilder.TlsHttpClient())
                {
                    client.BaseAddress = new Uri(ServerUrl);

                    response = await client.SendAsync(request);
                    request.Dispose();
                }

                if (!response.IsSuccessStatusCode)
                {
                    _logger.Error("Request ended with error response: " + response);
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        _logger.Error("Unauthorized response when SendNotificationPackageAsync request");
                        throw new UnauthorizedResponseException(ExceptionMessagesDesktopConstants.UnauthorizedAccessWhileSendingNotificationPackage);
                    }
                    else if (response.StatusCode == HttpStatusCode.InternalServerError)
                        throw new InternalServerErrorException(ExceptionMessagesDesktopConstants.InternalServerErrorWhileSendingNotificationPackage);
                }
            }
            catch (WebException webEx)
            {
                WebLoggerError(webEx);
            }
            catch (Exception ex)
            {
                _logger.Error("Something gone wrong while sending notification package. Exception details: " + ex);
                throw ex;
            }
        }

        /// <summary>
        /// Finds a top-level window whose caption equals the license-expired caption and sends it
        /// WM_CLOSE. It does nothing if no such window exists. It does not clear
        /// _licenseExpiredMessageShown, so closing the box does not let it be shown again.
        /// </summary>
        public static void CloseMessageBox()
        {
            IntPtr windowHandle = FindWindow(null, LicensingConstants.LicenseExpiredMessageCaption);
            if (windowHandle != IntPtr.Zero)
            {
                SendMessage(windowHandle, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
            }
        }

        /// <summary>
        /// Posts a screen frames container to the image cache as JSON after checking its size. A
        /// 423 reply shows the expired-license box at most once and returns quietly. 401 and 500
        /// replies throw, and any reply that gets past the 423 check clears the license flag.
        /// </summary>
        public static async Task SendNotificationPackageAsync(ScreenFramesContainer package)
        {
            var token = new TokenManager().Token;
            if (token == null)
            {
                _logger.Error("Unauthorized exception because of missing token");
                throw new UnauthorizedResponseException(ExceptionMessagesDesktopConstants.MissingToken);
            }

            var content = new StringContent(JsonConvert.SerializeObject(package), Encoding.UTF8, "application/json");

            // The size check runs before the request exists. An oversize package lowers the screen
            // resolution and throws OverflowException, which propagates because it happens outside
            // the try.
            ValidateContentLength(content.Headers.ContentLength);

            var request = new HttpRequestMessage() { RequestUri = new Uri(ServerUrl + $"/ImageCache/Post"), Method = HttpMethod.Post, Content = content };
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

            try
            {
                HttpResponseMessage response;
                using (var client = ClientBuilder.TlsHttpClient())
                {
                    client.BaseAddress = new Uri(ServerUrl);

                    response = await client.SendAsync(request);
                    request.Dispose();
                }
                // The content is disposed after sending here, which SendLocalDataAsync and similar
                // methods do not do.
                content.Dispose();

                if (!response.IsSuccessStatusCode)
                {
                    _logger.Error("Request ended with error response: " + response);
                    // The status is compared by its numeric value 423, cast to HttpStatusCode. It
                    // is handled before the other checks so this reply never throws.
                    if (response.StatusCode == (System.Net.HttpStatusCode)423)
                    {
                        ShowExpiredLicenseMessage();
                        // Returning here skips the flag reset below, so repeated 423 replies keep
                        // the box from opening again.
                        return;
                    }
                    else if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        _logger.Error("Unauthorized response when SendNotificationPackageAsync request");
                        throw new UnauthorizedResponseException(ExceptionMessagesDesktopConstants.UnauthorizedAccessWhileSendingNotificationPackage);
                    }
                    else if (response.StatusCode == HttpStatusCode.InternalServerError)
                        throw new InternalServerErrorException(ExceptionMessagesDesktopConstants.InternalServerErrorWhileSendingNotificationPackage);
                }

                // Reached on success and on failure codes other than 423, 401 and 500. Clearing
                // the flag lets the next 423 reply show the license box again.
                _licenseExpiredMessageShown = false;
            }
            catch (WebException webEx)
            {
                WebLoggerError(webEx);
            }
            catch (Exception ex)
            {
                _logger.Error("Something gone wrong while sending notification package. Exception details: " + ex);
                throw ex;
            }
        }

        /// <summary>
        /// Posts one client screen image as JSON to the image cache after the same size check as
        /// the notification package. Unlike that method, a 423 reply gets no special handling and
        /// the license flag is not touched.
        /// </summary>
        public static async Task SendImageAsync(ClientScreenImage screenImage)
        {
            var token = new TokenManager().Token;
            if (token == null)
            {
                _logger.Error("Unauthorized exception because of missing token");
                throw new UnauthorizedResponseException(ExceptionMessagesDesktopConstants.MissingToken);
            }

            var content = new StringContent(JsonConvert.SerializeObject(screenImage), Encoding.UTF8, "application/json");

            ValidateContentLength(content.Headers.ContentLength);

            var request = new HttpRequestMessage() { RequestUri = new Uri(ServerUrl + $"/ImageCache/PostImage"), Method = HttpMethod.Post, Content = content };
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

            try
            {
                HttpResponseMessage response;
                using (var client = ClientBuilder.TlsHttpClient())
                {
                    client.BaseAddress = new Uri(ServerUrl);

                    response = await client.SendAsync(request);
                    request.Dispose();
                }
                content.Dispose();

                if (!response.IsSuccessStatusCode)
                {
                    _logger.Error("Request ended with error response: " + response);
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        _logger.Error("Unauthorized response when SendNotificationPackageAsync request");
                        throw new UnauthorizedResponseException(ExceptionMessagesDesktopConstants.UnauthorizedAccessWhileSendingNotificationPackage);
                    }
                    else if (response.StatusCode == HttpStatusCode.InternalServerError)
                        throw new InternalServerErrorException(ExceptionMessagesDesktopConstants.InternalServerErrorWhileSendingNotificationPackage);
                }
            }
            catch (WebException webEx)
            {
                WebLoggerError(webEx);
            }
            catch (Exception ex)
            {
                _logger.Error("Something gone wrong while sending notification package. Exception details: " + ex);
                throw ex;
            }
        }

        /// <summary>
        /// Tells the image cache to use a new interval for this machine. The interval and the local
        /// physical address travel in the query string. The reply is not inspected, so only
        /// exceptions from sending or from WebLoggerError reach the caller.
        /// </summary>
        public static async Task SendCachePolicyAsync(int interval)
        {
            var token = new TokenManager().Token;
            if (token == null)
            {
                _logger.Error("Unauthorized exception because of missing token");
                throw new UnauthorizedResponseException(ExceptionMessagesDesktopConstants.MissingToken);
            }

            var physicalAddress = PhysicalAddressHelper.GetLocalPhysicalAddress();
            var request = new HttpRequestMessage() { RequestUri = new Uri(ServerUrl + $"/ImageCache/ChangeCachePolicy?interval={interval}&physicalAddress={physicalAddress}"), Method = HttpMethod.Post };
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

            try
            {
                using (var client = ClientBuilder.TlsHttpClient())
                {
                    client.BaseAddress = new Uri(ServerUrl);

                    // The response is discarded; a failure status here completes the task
                    // normally.
                    await client.SendAsync(request);
                    request.Dispose();
                }
            }
            catch (WebException webEx)
            {
                WebLoggerError(webEx);
            }
            catch (Exception ex)
            {
                _logger.Error("Something gone wrong while sending cache policy. Exception details: " + ex);
                throw ex;
            }
        }

        /// <summary>
        /// Posts a "cache changed" event for a group, passing the group name unescaped in the
        /// query. As with the cache policy call, the reply status is ignored.
        /// </summary>
        public static async Task CacheChangedAsync(string groupName)
        {
            var token = new TokenManager().Token;
            if (token == null)
            {
                _logger.Error("Unauthorized exception because of missing token");
                throw new UnauthorizedResponseException(ExceptionMessagesDesktopConstants.MissingToken);
            }

            var request = new HttpRequestMessage() { RequestUri = new Uri(ServerUrl + $"/ImageCache/ScreenCacheChanged?groupName=" + groupName), Method = HttpMethod.Post };
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

            try
            {
                using (var client = ClientBuilder.TlsHttpClient())
                {
                    client.BaseAddress = new Uri(ServerUrl);

                    await client.SendAsync(request);
                    request.Dispose();
                }
            }
            catch (WebException webEx)
            {
                WebLoggerError(webEx);
            }
            catch (Exception ex)
            {
                _logger.Error("Something gone wrong while sending changed cache event. Exception details: " + ex);
                throw ex;
            }
        }

        /// <summary>
        /// A null length compares as false with Int32.MaxValue, so content of unknown length
        /// passes. Example: 3,000,000,000 bytes exceeds 2,147,483,647. The full-screen resolution
        /// is lowered first, so later captures serialize smaller, and then OverflowException is
        /// thrown.
        /// </summary>
        private static void ValidateContentLength(long? contentLength)
        {
            if (contentLength > Int32.MaxValue)
            {
                ScreenManager.DecreaseResolutionOfTheFullScreen();

                _logger.Error($"Request content has length {contentLength} which is larger than the maximum.");
                throw new OverflowException(ExceptionMessagesDesktopConstants.RequestContentLengthIsOverflowed);
            }
        }

        /// <summary>
        /// Serializes a LocalData package and posts it under the given context id. 401 and 500
        /// replies throw; other failures are logged only.
        /// </summary>
        public static async Task SendLocalDataAsync(LocalData package, string ctxId)
        {
            var token = new TokenManager().Token;
            if (token == null)
            {
                _logger.Error("Unauthorized exception because of missing token");
                throw new UnauthorizedResponseException(ExceptionMessagesDesktopConstants.MissingToken);
            }

            var content = new StringContent(JsonConvert.SerializeObject(package), Encoding.UTF8, "application/json");

            var request = new HttpRequestMessage() { RequestUri = new Uri(ServerUrl + $"/api/Machine/PostLocalData/" + ctxId), Method = HttpMethod.Post, Content = content };
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

            try
            {
                HttpResponseMessage response;
                using (var client = ClientBuilder.TlsHttpClient())
                {
                    client.BaseAddress = new Uri(ServerUrl);

                    response = await client.SendAsync(request);
                    request.Dispose();
                }

                if (!response.IsSuccessStatusCode)
                {
                    _logger.Error("Request ended with error response: " + response);
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        _logger.Error("Unauthorized response when SendLocalDataAsync request");
                        throw new UnauthorizedResponseException(ExceptionMessagesDesktopConstants.UnauthorizedAccessWhileSendingLocalDataPackage);
                    }
                    else if (response.StatusCode == HttpStatusCode.InternalServerError)
                        throw new InternalServerErrorException(ExceptionMessagesDesktopConstants.InternalServerErrorWhileSendingLocalDataPackage);
                }
            }
            catch (WebException webEx)
            {
                WebLoggerError(webEx);
            }
            catch (Exception ex)
            {
                _logger.Error("Something gone wrong while sending local data package. Exception details: " + ex);
                throw ex;
            }
        }

        /// <summary>
        /// Reports this machine's title and snapshot number to the server. The local physical
        /// address identifies the machine, and all three values travel in a JSON body.
        /// </summary>
        public static async Task ReportMachineTitleAsync(string title, int snapshot)
        {
            var token = new TokenManager().Token;
            if (token == null)
            {
                _logger.Error("Unauthorized exception because of missing token");
                throw new UnauthorizedResponseException(ExceptionMessagesDesktopConstants.MissingToken);
            }

            var dataToPost = new MachineTitleReportViewModel(PhysicalAddressHelper.GetLocalPhysicalAddress(), title, snapshot);

            var content = new StringContent(JsonConvert.SerializeObject(dataToPost), Encoding.UTF8, "application/json");

            var request = new HttpRequestMessage() { RequestUri = new Uri(ServerUrl + $"/api/Machine/UpdateMachineTitle"), Method = HttpMethod.Post, Content = content };
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

            try
            {
                HttpResponseMessage response;
                using (var client = ClientBuilder.TlsHttpClient())
                {
                    client.BaseAddress = new Uri(ServerUrl);

                    response = await client.SendAsync(request);
                }

                if (!response.IsSuccessStatusCode)
                {
                    _logger.Error("Request ended with error response: " + response);
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        _logger.Error("Unauthorized response when ReportMachineTitleAsync request");
                        throw new UnauthorizedResponseException(ExceptionMessagesDesktopConstants.UnauthorizedAccessWhileSendingMachineTitleNotification);
                    }
                    else if (response.StatusCode == HttpStatusCode.InternalServerError)
                        throw new InternalServerErrorException(ExceptionMessagesDesktopConstants.InternalServerErrorWhileSendingMachineTitleNotification);
                }
            }
            catch (WebException webEx)
            {
                WebLoggerError(webEx);
            }
            catch (Exception ex)
            {
                _logger.Error("Something gone wrong while sending machine title notification. Exception details: " + ex);
                throw ex;
            }
        }

        /// <summary>
        /// Asks the server to put this machine in a category. The nullable categoryId is passed
        /// into the view model as given. Error handling and messages match the title report.
        /// </summary>
        public static async Task AssignDeviceToCategoryAsync(int? categoryId)
        {
            var token = new TokenManager().Token;
            if (token == null)
            {
                _logger.Error("Unauthorized exception because of missing token");
                throw new UnauthorizedResponseException(ExceptionMessagesDesktopConstants.MissingToken);
            }

            var dataToPost = new AssignDeviceToCategoryViewModel(PhysicalAddressHelper.GetLocalPhysicalAddress(), categoryId);

            var content = new StringContent(JsonConvert.SerializeObject(dataToPost), Encoding.UTF8, "application/json");

            var request = new HttpRequestMessage() { RequestUri = new Uri(ServerUrl + $"/api/Machine/AssignToCategory"), Method = HttpMethod.Post, Content = content };
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

            try
            {
                HttpResponseMessage response;
                using (var client = ClientBuilder.TlsHttpClient())
                {
                    client.BaseAddress = new Uri(ServerUrl);

                    response = await client.SendAsync(request);
                }

                if (!response.IsSuccessStatusCode)
                {
                    _logger.Error("Request ended with error response: " + response);
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        _logger.Error("Unauthorized response when ReportMachineTitleAsync request");
                        throw new UnauthorizedResponseException(ExceptionMessagesDesktopConstants.UnauthorizedAccessWhileSendingMachineTitleNotification);
                    }
                    else if (response.StatusCode == HttpStatusCode.InternalServerError)
                        throw new InternalServerErrorException(ExceptionMessagesDesktopConstants.InternalServerErrorWhileSendingMachineTitleNotification);
                }
            }
            catch (WebException webEx)
            {
                WebLoggerError(webEx);
            }
            catch (Exception ex)
            {
                _logger.Error("Something gone wrong while sending machine title notification. Exception details: " + ex);
                throw ex;
            }
        }

        /// <summary>
        /// Builds an error report from this machine's address, its configured location name,
        /// optional monitor details and the given exception, then posts it. Monitor handler and
        /// title stay null when no screen is given. A missing token throws before anything is sent,
        /// so the report is lost in that case.
        /// </summary>
        public static async Task ReportErrorAsync(string messageToShow, ScreenInfo1 screen = null, Exception exception = null, ErrorType errorType = ErrorType.ClientError)
        {
            // The report is built before the token check, so nothing in this object depends on
            // authentication.
            var errorReport = new ErrorReport
            {
                PhysicalAddress = PhysicalAddressHelper.GetLocalPhysicalAddress(),
                MachineTitle = SettingsService.SettingsService.Instance.Config.LocationName,
                MonitorHandler = screen?.ScreenID,
                MonitorTitle = screen?.Name,
                ErrorType = errorType,
                Message = messageToShow,
                Exception = exception
            };

            var token = new TokenManager().Token;
            if (token == null)
            {
                _logger.Error("Unauthorized exception because of missing token");
                throw new UnauthorizedResponseException(ExceptionMessagesDesktopConstants.MissingToken);
            }

            // Serialization happens inside the try. If the Exception object cannot be serialized,
            // the error is logged and rethrown by the general catch.
            try
            {
                // The exception object is serialized in full with the report, including whatever
                // members Json.NET exposes.
                var content = new StringContent(JsonConvert.SerializeObject(errorReport), Encoding.UTF8, "application/json");

                var request = new HttpRequestMessage() { RequestUri = new Uri(ServerUrl + $"/api/Machine/ReportMachineError"), Method = HttpMethod.Post, Content = content };
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

                HttpResponseMessage response;
                using (var client = ClientBuilder.TlsHttpClient())
                {
                    client.BaseAddress = new Uri(ServerUrl);

                    response = await client.SendAsync(request);
                }

                if (!response.IsSuccessStatusCode)
                {
                    _logger.Error("Request ended with error response: " + response);
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        _logger.Error("Unauthorized response when ReportErrorAsync request");
                        throw new UnauthorizedResponseException(ExceptionMessagesDesktopConstants.UnauthorizedAccessWhileSendingMachineTitleNotification);
                    }
                    else if (response.StatusCode == HttpStatusCode.InternalServerError)
                        throw new InternalServerErrorException(ExceptionMessagesDesktopConstants.InternalServerErrorWhileSendingMachineTitleNotification);
                }
            }
            catch (WebException webEx)
            {
                WebLoggerError(webEx);
            }
            catch (Exception ex)
            {
                _logger.Error("Something gone wrong while sending machine title notification. Exception details: " + ex);
                throw ex;
            }
        }

        /// <summary>
        /// Maps a WebException to the program's exceptions. Protocol errors with 401 or 500 throw
        /// UnauthorizedResponseException or InternalServerErrorException. Connect and
        /// name-resolution failures throw ConnectionFailureException. A receive failure is logged
        /// as a warning, and everything else (timeouts, other HTTP codes) returns normally, so the
        /// caller's code after the catch runs.
        /// </summary>
        public static void WebLoggerError(WebException webEx)
        {
            // Every web failure is logged first, whatever is decided below.
            _logger.Error("Some web exception occured while fetching file from server. Exception details: ", webEx);
            if (webEx.Status == WebExceptionStatus.ProtocolError)
            {
                // With ProtocolError the response holds the server's HTTP reply, which is read
                // here for its status code and description.
                var code = (HttpWebResponse)webEx.Response;
                if (code.StatusCode == HttpStatusCode.Unauthorized)
                {
                    _logger.Error("Unauthorized when FetchFileFromServer request");
                    throw new UnauthorizedResponseException(ExceptionMessagesDesktopConstants.UnauthorizedAccessWhileFetchingFileFromServer, webEx);
                }
                else if (code.StatusCode == HttpStatusCode.InternalServerError)
                    throw new InternalServerErrorException(string.Format(ExceptionMessagesDesktopConstants.InternalServerErrorOccured ,code.StatusDescription), webEx);
            }
            // Built for every status that gets this far, but thrown only for the two connection
            // statuses and only logged for ReceiveFailure.
            var exception = new ConnectionFailureException(string.Format(ExceptionMessagesDesktopConstants.ProblemsWithConnectingToServer ,webEx.Message), webEx);
            if (webEx.Status == WebExceptionStatus.ConnectFailure || webEx.Status == WebExceptionStatus.NameResolutionFailure)
                throw exception;
            if (webEx.Status == WebExceptionStatus.ReceiveFailure)
            {
                _logger.Warn(exception);
            }
        }

        /// <summary>
        /// Downloads one OS base license file into the OS base folder and returns its relative
        /// path. Names that resolve outside the folder are rejected before any request. The saved
        /// path is returned even when a web failure was only logged, so the file may not exist.
        /// </summary>
        public static string DownloadOSBaseLicenseFile(string fileName)
        {
            System.IO.Directory.CreateDirectory(DesktopConstants.OSBaseFolderName); // Creates if not exists

            var remoteUri = ServerUrl + "/api/licenses/download-osbase-file?fileName=" + fileName;
            // Example: fileName "../x.lic" resolves above the folder, so the check below throws
            // ArgumentException without touching the network.
            var saveAs = DesktopConstants.OSBaseFolderName + "/" + fileName;
            if (!IsPathInsideDirectory(DesktopConstants.OSBaseFolderName, saveAs))
            {
                _logger.Error("File name \"" + fileName + "\" points outside of the license folder.");
                throw new ArgumentException("File name points outside of the license folder.", nameof(fileName));
            }

            // Unlike most methods here, a null token is not checked before the download.
            var token = new TokenManager().Token;
            try
            {
                var web = ClientBuilder.GetWebClient(ServerUrl.Contains("https"));
                // Header name and bearer prefix come from constants, where the other requests
                // build the header from literals.
                web.Headers.Add(GeneralConstants.AuthorizationHeaderName, GeneralConstants.BearerPrefix + token);
                web.DownloadFile(new Uri(remoteUri), saveAs);
            }
            catch (WebException webEx)
            {
                WebLoggerError(webEx);
            }
            catch (Exception ex)
            {
                _logger.Error("Something gone wrong while fetching file from remote server. Exception details: " + ex);
                throw ex;
            }

            return saveAs;
        }

        /// <summary>
        /// Uploads a file as multipart form data together with this machine's physical address.
        /// Because it returns void, callers cannot await it or observe its outcome. Every
        /// exception, including a missing file or a network failure, is caught and discarded.
        /// </summary>
        public static async void SendFileToserver(string filepath)
        {
            var token = new TokenManager().Token;
            var machinePhysicalAddress = PhysicalAddressHelper.GetLocalPhysicalAddress();
            try
            {
                using (var client = new HttpClient())
                using (var content = new MultipartFormDataContent())
                {
                    // Reads the whole file into memory before sending.
                    var fileContent = new ByteArrayContent(System.IO.File.ReadAllBytes(filepath));
                    // Only the bare file name is sent to the server, not the local directory path.
                    fileContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                    {
                        FileName = System.IO.Path.GetFileName(filepath)
                    };
                    // The token is set on the client's default headers, and this client is a plain
                    // HttpClient rather than the TLS-configured one from ClientBuilder.
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                    content.Add(fileContent);
                    // Sent as a named form field next to the unnamed file part.
                    content.Add(new StringContent(machinePhysicalAddress), "machinePhysicalAddress");
                    // The response is not checked, so a failure status goes unnoticed.
                    var response = await client.PostAsync(ServerUrl + "/api/File/DownloadLogs", content);
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Shows the license-expired box only if it has not been shown since the flag was last
        /// cleared. The flag is set before the blocking Show call, so a later call while the box is
        /// still open finds it set and returns.
        /// </summary>
        private static void ShowExpiredLicenseMessage()
        {
            if (!_licenseExpiredMessageShown)
            {
                _licenseExpiredMessageShown = true;
                MessageBox.Show(
                    LicensingConstants.LicenseExpiredMessageText,
                    LicensingConstants.LicenseExpiredMessageCaption
                );
            }
        }

        /// <summary>
        /// Returns true if path resolves to a location under directory, comparing full paths
        /// without regard to case. An empty or null directory means the current directory.
        /// </summary>
        private static bool IsPathInsideDirectory(string directory, string path)
        {
            var baseFull = System.IO.Path.GetFullPath(string.IsNullOrEmpty(directory) ? "." : directory);
            // The trailing separator stops a sibling with a longer name from matching: base
            // "C:\data\" is not a prefix of "C:\data2\f.txt", though "C:\data" would be.
            if (!baseFull.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                baseFull += System.IO.Path.DirectorySeparatorChar;
            var full = System.IO.Path.GetFullPath(path);
            return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Downloads one file by server id into the given folder under the given name. A name that
        /// resolves outside the folder is logged and skipped without throwing. The token is read
        /// when the request is built, once per file.
        /// </summary>
        private static void FetchFileFromServer(string directory, string fileName, string fileId)
        {
            string filePath = System.IO.Path.Combine(directory, fileName);
            if (!IsPathInsideDirectory(directory, filePath))
            {
                _logger.Error("File name \"" + fileName + "\" points outside of the playlist data folder.");
                return;
            }
            var remoteUri = ServerUrl + "/api/File/GetFile/" + fileId;
            // An existing file is only logged; the download below still runs with the same target
            // path.
            if (System.IO.File.Exists(filePath))
                _logger.Error("File with name \"" + filePath + "\" already exists!");
            try
            {
                using (var web = ClientBuilder.GetWebClient(ServerUrl.Contains("https")))
                {
                    // Uses the shared User-Agent constant, where the sync and playlist calls use
                    // their own literal string.
                    web.Headers["User-Agent"] = GeneralConstants.UserAgentValue;
                    web.Headers["Authorization"] = "Bearer " + TokenManager.GetTokenOrThrowIfNull();
                    web.DownloadFile(new Uri(remoteUri), filePath);
                }
            }
            catch (WebException webEx)
            {
                WebLoggerError(webEx);
            }
            catch (Exception ex)
            {
                _logger.Error("Something gone wrong while fetching file from remote server. Exception details: " + ex);
                throw ex;
            }
        }
    }
}
