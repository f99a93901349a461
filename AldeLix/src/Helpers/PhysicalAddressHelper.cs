using System;
using System.Linq;
using System.Net.NetworkInformation;

namespace AldeLix.Helpers
{
    /// <summary>
    /// The machine's physical (MAC) address, by which the server knows it: twelve hex digits
    /// without separators, e.g. "00155D012345".
    /// </summary>
    public static class PhysicalAddressHelper
    {
        private static readonly Lazy<string> _localPhysicalAddress = new Lazy<string>(() =>
            NetworkInterface.GetAllNetworkInterfaces()
                .Where(nic => nic.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .OrderByDescending(nic => nic.OperationalStatus == OperationalStatus.Up)
                .Select(nic => nic.GetPhysicalAddress().ToString())
                .FirstOrDefault(address => address.Length == 12 && address.Trim('0').Length > 0)
            ?? string.Empty);

        /// <summary>
        /// The address of the first network adapter that is up; empty on a machine without one.
        /// It is read once.
        /// </summary>
        public static string GetLocalPhysicalAddress()
        {
            return _localPhysicalAddress.Value;
        }
    }
}
