/*
 * Identifies a monitor by machine MAC address plus monitor handler, with a "mac:handler" string
 * form that drives parsing, hashing and equality.
 */
using Zenlelin.Domain.Entities;
using System;
using System.ComponentModel.DataAnnotations;

namespace Zenlelin.Domain
{
    public class MonitorKey
    {
        [Required]
        [MinLength(12)]
        [MaxLength(12)]
        public string MachineMacAddress { get; set; }
        [Required]
        public string MonitorHandler { get; set; }
        public static string CreateFormattedString(string mac, string id)
        {
            return mac + ':' + id;
        }

        public override string ToString()
        {
            return CreateFormattedString(MachineMacAddress, MonitorHandler);
        }

        /// <summary>
        /// Splits on every colon, so the text must hold exactly one; "001122334455:3" gives MAC
        /// "001122334455" and handler "3", while any extra ':' yields three or more parts and
        /// throws ArgumentException.
        /// </summary>
        public static explicit operator MonitorKey(string value)
        {

            string[] strs = value.Split(':');

            if (strs.Length != 2) throw new ArgumentException();

            return new MonitorKey { MachineMacAddress = strs[0], MonitorHandler = strs[1] };
        }

        /// <summary>
        /// Two null references are equal and one null is not; otherwise both fields must match
        /// exactly, case included.
        /// </summary>
        public static bool operator ==(MonitorKey point1, MonitorKey point2)
        {
            if (ReferenceEquals(point1, point2)) return true;
            if (ReferenceEquals(point1, null) || ReferenceEquals(point2, null)) return false;
            return point1.MachineMacAddress == point2.MachineMacAddress && point1.MonitorHandler == point2.MonitorHandler;
        }

        public static bool operator !=(MonitorKey point1, MonitorKey point2)
        {
            return !(point1 == point2);
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

        /// <summary>
        /// Compares string forms, so any object whose ToString gives the same "mac:handler" text, a
        /// plain string included, counts as equal; GetHashCode hashes that same text to stay
        /// consistent.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            return ToString() == obj.ToString();
        }

        public bool BelongsToMonitor(Monitor monitor)
        {

            return monitor.MachinePhysicalAddress == this.MachineMacAddress && monitor.MonitorHandler == this.MonitorHandler;
        }

    }
}
