/*
 * Registry value names and key paths, with the client and server keys built as subkeys of
 * SOFTWARE.
 */
namespace Zenlelin.Domain.Core.Constants.Common
{
    public class RegistryConstants
    {
        public RegistryConstants()
        {

        }

        public static readonly string ServerVersionRegistryValue = "ServerVersion";
        public static readonly string ClientVersionRegistryValue = "ClientVersion";

        /// <summary>
        /// Must stay declared above the keys built from it. Static initializers run in text order,
        /// and string.Join would treat a still-null value as empty, producing a path that starts
        /// with a backslash.
        /// </summary>
        public static readonly string SoftwareRegistryKey = "SOFTWARE";

        /// <summary>
        /// SOFTWARE\AldeLix
        /// </summary>
        public static readonly string DesktopClientRegistryKey = string.Join(@"\", SoftwareRegistryKey, "AldeLix");

        /// <summary>
        /// SOFTWARE\RenmeMexServer
        /// </summary>
        public static readonly string ServerRegistryKey = string.Join(@"\", SoftwareRegistryKey, "RenmeMexServer");

        public static readonly string HkeyLocalMachineEntry = "HKEY_LOCAL_MACHINE";

        public static readonly string BackSlashSplitter = @"\";
    }
}
