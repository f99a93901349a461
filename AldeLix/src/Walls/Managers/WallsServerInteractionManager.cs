using System;
using System.Collections.Specialized;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

using log4net;

using AldeLix.Helpers;
using AldeLix.DraroLio.Util.Exceptions;
using AldeLix.Services.Auth;
using AldeLix.Services.Singletones;

using Zenlelin.Common.Domain.Models.RealTimeInteraction;
using Zenlelin.Common.Domain.Models.WallsModels;
using Zenlelin.Domain.Core.Constants.Common;
using Zenlelin.Domain.Core.Constants.Desktop;
using Zenlelin.Domain.Core.RealtimeInteraction.Notifications;
using Zenlelin.Domain.Core.ViewModels.WallsViewModels.OSBaseViewModels;

using Newtonsoft.Json;

using Formatting = Newtonsoft.Json.Formatting;
using AldeLix.Constants;

namespace AldeLix.Walls.Managers
{
	/// <summary>
	/// Sends client state to the gateway. Each request method reads the bearer token through
	/// GetTokenOrThrowIfNull before it builds its request.
	/// </summary>
	public static class WallsServerInteractionManager
	{
		private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		private readonly static object _downloadSpacedeskFileLocker = new object();
		/// <summary>
		/// Build runs on every read, because this is an expression-bodied property.
		/// </summary>
		public static string ServerUrl =>
			BaseGatewayUriBuilder.Build();

		public static async Task SendWallsApplicationNameAsync(string userId, string applicationName)
		{
			string remoteUrl = $"{ServerUrl}/api/walls/wall-drivers/notify-user-with-application-name/{userId}";

			NameValueCollection query = new NameValueCollection { { "applicationName", applicationName } };

			await SendGetRequestWithQueryAsync(remoteUrl, query);
		}
		public static async Task SendIsCurrentApplicationIsRunningAsAdminAsync(string userId, bool isAdmin)
		{
			string remoteUrl = $"{ServerUrl}/api/walls/wall-management/notify-user-with-client-rights/{userId}";

			// bool.ToString gives "True" or "False", so a true flag is sent as
			// isRunningAsAdmin=True.
			NameValueCollection query = new NameValueCollection { { "isRunningAsAdmin", isAdmin.ToString() } };

			await SendGetRequestWithQueryAsync(remoteUrl, query);
		}

		public static async Task SendIsCurrentApplicationReadyForUsageAsync(string userId, bool isContentRunning)
		{
			string remoteUrl = $"{ServerUrl}/api/walls/wall-management/notify-user-with-client-availability/{userId}";

			NameValueCollection query = new NameValueCollection { { "isContentRunning", isContentRunning.ToString() } };

			await SendGetRequestWithQueryAsync(remoteUrl, query);
		}

		public static async Task SendIsClientWasRestartedAsync(string userId, bool isRestarted)
		{
			string remoteUrl = $"{ServerUrl}/api/walls/wall-management/notify-user-with-restarting-status/{userId}";

			NameValueCollection query = new NameValueCollection { { "isRestarted", isRestarted.ToString() } };

			await SendGetRequestWithQueryAsync(remoteUrl, query);
		}

		public static async Task SendCurrentPresetAsync(string userId, Preset preset)
		{
			string presetJson = JsonConvert.SerializeObject(preset);
			string remoteUrl = $"{ServerUrl}/api/walls/presets/notify-user-with-preset/{userId}";

			await SendPackageToServerAsync(presetJson, remoteUrl, GeneralConstants.PresetPackageName);
		}

		public static async Task SendNotificationAsync(string userId, string message)
		{
			Notification notification = new Notification { UserId = userId, Message = message };

			string notificationJson = JsonConvert.SerializeObject(notification);
			string remoteUrl = $"{ServerUrl}/api/Machine/notify-user-with-info";

			await SendPackageToServerAsync(notificationJson, remoteUrl, GeneralConstants.PresetPackageName);
		}

		private static async Task<string> SendGetRequestWithQueryAsync(string remoteUrl, NameValueCollection query)
		{
			// The token is read outside the try, so a failure here is not logged by either handler
			// below.
			string token = TokenManager.GetTokenOrThrowIfNull();
			string data;

			try
			{
				using (WebClient client = ClientBuilder.GetWebClient(ServerUrl.Contains("https")))
				{
					// WebClient appends QueryString to remoteUrl when the request is sent.
					client.QueryString = query;

					client.Headers[HttpRequestHeader.UserAgent] = GeneralConstants.UserAgentValue;
					client.Headers[HttpRequestHeader.Authorization] = GeneralConstants.BearerPrefix + token;

					data = await client.DownloadStringTaskAsync(remoteUrl);
				}
			}
			catch (WebException webEx)
			{
				ServerInteractionProvider.WebLoggerError(webEx);
				throw;
			}
			catch (Exception exception)
			{
				_logger.Error("Something gone wrong while synch with server. Exception details: " + exception);
				throw;
			}

			return data;
		}

		public static async Task SendPackageToServerAsync(string package, string remoteUri, string packageName)
		{
			string token = TokenManager.GetTokenOrThrowIfNull();

			HttpRequestMessage request = new HttpRequestMessage
			{
				RequestUri = new Uri(remoteUri),
				Method = HttpMethod.Post,
				Content = new StringContent(package, Encoding.UTF8, "application/json")
			};
			request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

			try
			{
				HttpResponseMessage response;
				using (HttpClient client = ClientBuilder.TlsHttpClient())
				{
					client.BaseAddress = new Uri(ServerUrl);

					response = await client.SendAsync(request);
				}

				// Only 401 and 500 throw. Any other failure status is logged, and the method
				// returns normally.
				if (!response.IsSuccessStatusCode)
				{
					_logger.Error("Request ended with error response: " + response);

					if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
					{
						string message = string.Format(ExceptionMessagesDesktopConstants.UnauthorizedAccessWhileSendingPackage, packageName);
						_logger.Error(message);

						// The general handler below catches this throw, logs it again and rethrows
						// it.
						throw new UnauthorizedResponseException(message);
					}
					else if(response.StatusCode == System.Net.HttpStatusCode.InternalServerError)
					{
						string message = string.Format(ExceptionMessagesDesktopConstants.InternalServerErrorWhileSendingPackage, packageName);
						_logger.Error(message);

						throw new InternalServerErrorException(message);
					}
				}
			}
			catch (WebException webException)
			{
				// A WebException is logged but not rethrown, so the caller sees the send as
				// completed.
				ServerInteractionProvider.WebLoggerError(webException);
			}
			catch (Exception exception)
			{
				_logger.Error($"Something gone wrong while sending {packageName} package. Exception details: {exception}");
				throw;
			}
		}

		public static async Task SendNotificationOSBaseStateAsync(
			string userId,
			bool isRunning)
		{
			string remoteUrl = $"{ServerUrl}/api/walls/wall-drivers/notify-user-osbase-state/{userId}";

			NameValueCollection query = new NameValueCollection { { "isRunning", isRunning.ToString() } };
			await SendGetRequestWithQueryAsync(remoteUrl, query);
		}

		public static async Task SendAdbNotificationAsync(AdbNotification notification)
		{
			string remoteUrl = $"{ServerUrl}/api/ADB/notify-user-adb";

			using (HttpClient httpClient = ClientBuilder.TlsHttpClient())
			{
				string jsonData = JsonConvert.SerializeObject(notification);
				var data = new StringContent(jsonData, Encoding.UTF8, "application/json");
				httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", TokenManager.GetTokenOrThrowIfNull());

				var response = await httpClient.PostAsync(remoteUrl, data);
				string result = response.Content.ReadAsStringAsync().Result;
			}
		}

		public static bool DownloadSpacedeskFile(bool isLatest)
		{
			// isLatest is interpolated into the query as True or False.
			Uri uri = new Uri($"{ServerUrl}/api/ADB/download-spacedesk-file?isLatestVersion={isLatest}");
			try
			{
				_logger.Info($"Start {uri} request, to get Spacedesk apk file stream.");
				using (var client = ClientBuilder.GetWebClient(ServerUrl.Contains("https")))
				{
					client.Headers[HttpRequestHeader.UserAgent] = GeneralConstants.UserAgentValue;
					client.Headers[HttpRequestHeader.Authorization] = "Bearer " + TokenManager.GetTokenOrThrowIfNull();
					// The static lock makes the delete and the download of the shared file path
					// one step across concurrent calls. Header setup and the token read happen
					// outside the lock.
					lock (_downloadSpacedeskFileLocker)
					{
						if (System.IO.File.Exists(AdbConstants.SpacedeskApkFile))
							System.IO.File.Delete(AdbConstants.SpacedeskApkFile);

						client.DownloadFile(uri, AdbConstants.SpacedeskApkFile);
					}
				}
			}
			catch (Exception ex)
			{
				// Any failure, including a missing token, is logged and returned as false rather
				// than thrown.
				_logger.Error(ex.Message, ex);
				return false;
			}
			return true;
		}
	}
}
