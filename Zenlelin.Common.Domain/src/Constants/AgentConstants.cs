/*
 * Fixed values for collecting host details: WMI query texts for video controllers and the OS
 * caption, a registry key and value name for the Windows build number, performance counter names
 * for available memory and total CPU time, and socket host, port and fallback address values.
 */
namespace Zenlelin.Common.Domain.Constants
{
    public static class AgentConstants
    {
        public static readonly string AldeLixProcessName = "AldeLix";
        public static readonly string GetVideoControllerQuery = "select * from Win32_VideoController";
        public static readonly string GetOsNameQuery = "SELECT Caption FROM Win32_OperatingSystem";
        public static readonly string CurrentBuildNumber = "CurrentBuildNumber";
        public static readonly string CategoryNameRaw = "Memory";
        public static readonly string CounterNameRaw = "Available MBytes";
        public static readonly string CategoryNameCpu = "Processor";
        public static readonly string CounterNameCpu = "% Processor Time";
        public static readonly string InstanceNameCpu = "_Total";
        public static readonly string SocketHost = "8.8.8.8";
        public static readonly string DefaultIpAddress = "127.0.0.1";
        public static readonly string RegistryKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion";
        public const int ProtocolType = 0;
        public static readonly int SocketPort = 60666;
        /// <summary>
        /// This is a decimal megabyte, so 2,500,000 bytes divided by it gives 2 in integer
        /// division, not a 1,048,576-based figure.
        /// </summary>
        public static readonly int OneMegabyteInBytes = 1000000;
        public static readonly int Milliseconds1000 = 1000;
    }
}
