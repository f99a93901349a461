using System;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using log4net;
using Newtonsoft.Json;
using Zenlelin.Domain.Core.Constants.Desktop;
using Zenlelin.Domain.Core.Entities;

namespace AldeLix.Services.ClientControl
{
    /// <summary>
    /// The agent's client of the local RenmeMex service (DesktopConstants.WebServiceUrl), which
    /// keeps the agent running and shuts down, restarts or updates the machine. Each call returns
    /// the service's JSON answer, or null when the service cannot be reached.
    /// </summary>
    public static class ClientService
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The installed agent's version as the service reports it; this assembly's own version
        /// when the service cannot be reached.
        /// </summary>
        public static string GetClientVersion()
        {
            var answer = Get("GetClientVersion");
            return answer != null
                ? JsonConvert.DeserializeObject<string>(answer)
                : Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// Tells the service that the agent runs, so that its watchdog keeps it running.
        /// </summary>
        public static string OnClient()
        {
            return Get("OnClient");
        }

        public static string ShutDown()
        {
            return Get("ShutDown");
        }

        public static string Restart()
        {
            return Get("Restart");
        }

        public static string GetData()
        {
            return Get("GetData");
        }

        public static string GetSchedule()
        {
            return Get("GetSchedule");
        }

        /// <summary>
        /// Runs the installer the agent downloaded, against the configured gateway.
        /// </summary>
        public static string UpdateClient()
        {
            var config = Singletones.SettingsService.SettingsService.Instance.Config;
            return Get("UpdateClient?clientInstallerPath=" + Uri.EscapeDataString(DesktopConstants.UpdateClientInstallerPath)
                       + "&serverDomain=" + Uri.EscapeDataString(config.GatewayIp ?? string.Empty)
                       + "&serverPortNumber=" + config.GatewayPort);
        }

        public static async Task<string> SetMachineScheduleAsync(MachineSchedule machineSchedule)
        {
            using (var client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                client.Headers[HttpRequestHeader.ContentType] = DesktopConstants.WebServiceRequestJsonContent;
                try
                {
                    return await client.UploadStringTaskAsync(
                        DesktopConstants.WebServiceUrl + "SetMachineSchedule" + DesktopConstants.WebServiceJsonEndpoint,
                        DesktopConstants.WebServicePostRequest,
                        JsonConvert.SerializeObject(machineSchedule));
                }
                catch (WebException ex)
                {
                    _logger.Warn($"{DesktopConstants.RenmeMexServiceIsNotRunningMessage}: SetMachineSchedule - {ex.Message}");
                    return null;
                }
            }
        }

        private static string Get(string operation)
        {
            using (var client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                try
                {
                    return client.DownloadString(DesktopConstants.WebServiceUrl + operation);
                }
                catch (WebException ex)
                {
                    _logger.Warn($"{DesktopConstants.RenmeMexServiceIsNotRunningMessage}: {operation} - {ex.Message}");
                    return null;
                }
            }
        }
    }
}
