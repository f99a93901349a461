using System.IO;

namespace RenmeMex.Service.AutoShutdown
{
    /// <summary>
    /// The collections of keywords.
    /// </summary>
    internal static class StaticData
    {
        /// <summary>
        /// The schedules file name
        /// </summary>
        public static readonly string SchedulesFileName = "MachineSchedules.xml";

        /// <summary>
        /// The schedules file path
        /// </summary>
        public static readonly string ScheduleFilePath = Path.Combine(Directory.GetCurrentDirectory(), SchedulesFileName);

        /// <summary>
        /// The shutdown executable name.
        /// </summary>
        public static readonly string ShutDownExeName = "shutdown.exe";

        /// <summary>
        /// The ok response
        /// </summary>
        public static readonly string OkResponse = "Ok";

        /// <summary>
        /// The bad request response
        /// </summary>
        public static readonly string BadRequestResponse = "Bad Request";

        /// <summary>
        /// The restart parameter
        /// </summary>
        public static readonly string RestartParameter = "-r";

        /// <summary>
        /// The shut down parameter
        /// </summary>
        public static readonly string ShutDownParameter = "-s";

        /// <summary>
        /// The date time format
        /// </summary>
        public static readonly string DateTimeFormat = "HH:mm";

        /// <summary>
        /// The time span format
        /// </summary>
        public static readonly string TimeSpanFormat = @"hh\:mm";

        /// <summary>
        /// The file name
        /// </summary>
        public static readonly string FileName = "RenmeMexServiceConfig.txt";

        /// <summary>
        /// The uri
        /// </summary>
        public static readonly string Uri = "http://localhost:60665/";

        /// <summary>
        /// The client name
        /// </summary>
        public static readonly string ClientName = "AldeLix";
        /// <summary>
        /// The client process name
        /// </summary>
        public static readonly string AldeLixProcessName = "AldeLix";

        /// <summary>
        /// The client path registry key
        /// </summary>
        public static readonly string ClientRegistryKey = @"SOFTWARE\AldeLix";

        /// <summary>
        /// The client path registry value name
        /// </summary>
        public static readonly string ClientPathRegistryValueName = "ClientPath";

        /// <summary>
        /// The path to BAT file that turns off the displays 
        /// </summary>
        public static readonly string DisplaysOffBatPath = @"\Desktop.Client\Common\TurnOffDisplays.bat";

        /// <summary>
        /// The path to BAT file that turns on the displays 
        /// </summary>
        public static readonly string DisplaysOnBatPath = @"\Desktop.Client\Common\TurnOnDisplays.bat";

        /// <summary>
        /// The path of the agent below the application folder
        /// </summary>
        public static readonly string ClientExePath = @"\Desktop.Client\AldeLix.exe";

        /// <summary>
        /// The arguments of the agent's installer: quiet, with the server it connects to
        /// </summary>
        public static readonly string UpdateClientArguments = "/quiet SERVER_DOMAIN=\"{0}\" SERVER_PORT={1}";
    }
}
