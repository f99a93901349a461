using Zenlelin.Domain.Entities;
using System;
using System.Collections.Generic;

namespace Zenlelin.Models.SignalRCommunication.LocalDataModels
{
    /// <summary>
    /// Launchers known to one machine, keyed by MAC address.
    /// </summary>
    public class LocalData
    {
        public string MacAddress { get; set; }
        /// <summary>
        /// Starts as an empty list, so code may add to it without a null check, unless a caller
        /// sets it to null.
        /// </summary>
        public List<Launcher> LocalLaunchers { get; set; } = new List<Launcher>();        
        public DateTime LastUpdated { get; set; }
    }
}
