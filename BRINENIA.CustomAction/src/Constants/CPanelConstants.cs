/*
 * Holds command and path templates for a config file in the Monitors AnyWhere\Common directory:
 * its appSettings section is encrypted and the file is renamed. Each path template puts a {0} slot
 * right before "Monitors AnyWhere", so the prefix formatted in must end with a backslash. For
 * example, "D:\Apps\" gives "D:\Apps\Monitors AnyWhere\Common\web.config".
 */
using System;
using System.IO;

namespace BRINENIA.CustomAction.Constants
{
    public static class CPanelConstants
    {
        public static readonly string PowerShellFile = Environment.Is64BitOperatingSystem ?
            Path.Combine(Environment.ExpandEnvironmentVariables("%windir%"), @"system32", "Windowspowershell\\v1.0\\powershell.exe") :
            Path.Combine(Environment.ExpandEnvironmentVariables("%windir%"), @"sysnative", "Windowspowershell\\v1.0\\powershell.exe");

        /// <summary>
        /// These are cmd.exe arguments. When the text after /C starts with a quote, cmd strips the
        /// first and last quote characters, so the extra outer pair keeps the quoted aspnet_regiis
        /// path intact. -pef works on web.config inside the named directory, so encryption has to
        /// run while the file still has that name, before RenameFileCommand renames it.
        /// </summary>
        public static readonly string ConnectionStringEncryptionScript =
            "/C \"\"C:\\Windows\\Microsoft.NET\\Framework64\\v4.0.30319\\aspnet_regiis.exe\" -pef appSettings \"{0}Monitors AnyWhere\\Common\" -prov DataProtectionConfigurationProvider\"";

        public static readonly string RenameFileCommand =
            "Rename-Item '{0}Monitors AnyWhere\\Common\\web.config' 'ConfigureCpanelDNSZone.dll.config'";

        public static readonly string DeleteFileCommand =
            "/c del \"{0}\"";

        public static readonly string CommonDirectory = "{0}Monitors AnyWhere\\Common";
        public static readonly string WebConfigFile = "{0}Monitors AnyWhere\\Common\\web.config";
        public static readonly string ConfigureCpanelDNSZoneFile = "{0}Monitors AnyWhere\\Common\\ConfigureCpanelDNSZone.exe";
        public static readonly string ConfigureCpanelDNSZoneConfigFile = "{0}Monitors AnyWhere\\Common\\ConfigureCpanelDNSZone.dll.config";
        public static readonly string CmdExeFile = "cmd.exe";

        public static readonly string CPanelWebConfig =
            "CwQwz2fVFE7lwL4Rsbngr59Qq0zH1zuyI9wc5n48nZumuc4Hdw95OYFxAeuzDFnZNPbucsSU3qiLHQ+O9p/r4bbG+hGoP3F8fKCTHL0RoDiZurBOAeLziZ7l5ijDZ4/txBymaaGOoyKyAuvQ/VctLLdT3uYoca2Rn7jL4QoIrPRFiC+Dm73Qk6VpjqdGIbk9QNlda9mWL6K2Sx8unvxy+jvJWm8psYUBSdTEgP/CWSO3U97mKHGtkZ+4y+EKCKz0DT2vlIgfanbMSwgKmweYhV6B+IdXTcgT6Z9FTXxGLv7Dj9jKvn7T+paa+c+Ik3mztc2eXP1YBhW1jJSfDYIhwvtc/fQsU2EtLifDD/Gm8dU=";
    }
}
