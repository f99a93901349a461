/*
 * Identifies a monitor by machine address plus handler and converts between that pair and the text
 * "address:handler". ToString, the string cast, hashing and Equals all work through that text,
 * while == compares the two fields directly.
 */
using Zenlelin.Domain.Core.Entities;
using System.ComponentModel.DataAnnotations;

namespace Zenlelin.Domain.Core.Common.MonitorKey
{
    public class MonitorKey
    {
        [Required]
        [MinLength(10)]
        [MaxLength(12)]
        public string MachinePhysicalAddress { get; set; }

        [Required]
        public string MonitorHandler { get; set; }

        public static string CreateFormattedString(string physicalAddress, string id)
        {
            return physicalAddress + ":" + id;
        }

        public override string ToString()
        {
            return CreateFormattedString(this.MachinePhysicalAddress, this.MonitorHandler);
        }

        /// <summary>
        /// Parses "00a0c9ff12ab:7" into address "00a0c9ff12ab" and handler "7". Input with no colon
        /// or more than one throws ArgumentException, and a null string fails at Split. The
        /// validation attributes on the properties are not applied here.
        /// </summary>
        public static explicit operator MonitorKey(string value)
        {
            var splittedValue = value.Split(':');
            if (splittedValue.Length != 2)
            {
                throw new System.ArgumentException();
            }
            return new MonitorKey
            {
                MachinePhysicalAddress = splittedValue[0],
                MonitorHandler = splittedValue[1]
            };
        }

        public static bool operator ==(MonitorKey point1, MonitorKey point2)
        {
            if (ReferenceEquals(point1, point2))
            {
                return true;
            }
            if (ReferenceEquals(point1, null) || ReferenceEquals(point2, null))
            {
                return false;
            }
            return point1.MachinePhysicalAddress == point2.MachinePhysicalAddress
                && point1.MonitorHandler == point2.MonitorHandler;
        }

        public static bool operator !=(MonitorKey point1, MonitorKey point2)
        {
            return !(point1 == point2);
        }

        /// <summary>
        /// Hashing the same text that Equals compares gives equal keys the same hash in
        /// dictionaries and sets.
        /// </summary>
        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            return ToString() == obj.ToString();
        }

        /// <summary>
        /// Compares field by field against the monitor's own address and handler; a null monitor
        /// throws.
        /// </summary>
        public bool BelongsToMonitor(Monitor monitor)
        {
            return monitor.MachinePhysicalAddress == this.MachinePhysicalAddress
                && monitor.MonitorHandler == this.MonitorHandler; 
        }
    }
}
