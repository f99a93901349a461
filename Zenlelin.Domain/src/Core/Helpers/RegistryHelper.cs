/*
 * Reads two version strings from the local-machine registry, taking key and value names from the
 * statically imported RegistryConstants. Both methods open the key, check that the value exists,
 * and convert it to text. If the key or value is missing they return an empty string, so neither
 * method returns null.
 */
namespace Zenlelin.Domain.Core.Helpers
{
    using System.Linq;
    using Microsoft.Win32;
    using static Constants.Common.RegistryConstants;

    public class RegistryHelper
    {
        /// <summary>
        /// Get client version from the registry.
        /// </summary>
        /// <returns>Returns client version.</returns>
        public static string GetClientVersion()
        {
            // CreateSubKey with writable false opens the key, creating it if it is absent, and
            // gives a read-only handle that the using block disposes after the return.
            using (var clientRegistryKey = Registry.LocalMachine.CreateSubKey(DesktopClientRegistryKey, false))
            {
                var clientVersion = string.Empty;

                // GetValueNames is checked first so that a missing value leaves the result empty
                // instead of calling ToString on null. Values of any registry type come back as
                // their ToString text.
                if (clientRegistryKey != null && clientRegistryKey.GetValueNames().Contains(ClientVersionRegistryValue))
                {
                    clientVersion = clientRegistryKey.GetValue(ClientVersionRegistryValue).ToString();
                }

                return clientVersion;
            }
        }

        /// <summary>
        /// Get encrypted server version from the registry.
        /// </summary>
        /// <returns>Returns encrypted server version.</returns>
        public static string GetEncryptedServerVersion()
        {            
            using (var serverRegistryKey = Registry.LocalMachine.CreateSubKey(ServerRegistryKey, false))
            {
                var serverVersion = string.Empty;

                // The stored value is returned as-is, with no decryption at this point.
                if (serverRegistryKey != null && serverRegistryKey.GetValueNames().Contains(ServerVersionRegistryValue))
                {
                    serverVersion = serverRegistryKey.GetValue(ServerVersionRegistryValue).ToString();
                }
                    
                return serverVersion;
            }            
        }
    }
}
