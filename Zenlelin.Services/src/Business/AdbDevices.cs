/*
 * Keeps one shared list of device records, each holding four settable strings: IP address,
 * location, status and key.
 */
using System.Collections.Generic;

namespace Zenlelin.Services.Business
{
    public static class AdbDevices
    {
        public class Device
        {
            public Device()
            {
            }

            public string IpAddress { get; set; }
            public string Location { get; set; }
            public string Status { get; set; }
            public string DeviceKey { get; set; }
        }
        /// <summary>
        /// Starts as null until some caller assigns a list.
        /// </summary>
        public static List<Device> Devices { get; set; }
    }
}
