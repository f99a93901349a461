/*
 * Describes one error raised for a monitor on a machine: the machine's address and title, the
 * monitor's handler and title, an ErrorType category, a message and the Exception object.
 */
using System;
using Zenlelin.Domain.Core.Enumerations;

namespace Zenlelin.Domain.Core.RealtimeInteraction.Notifications
{
    public class ErrorReport
    {
        public string PhysicalAddress { get; set; }
        public string MachineTitle { get; set; }
        public string MonitorHandler { get; set; }
        public string MonitorTitle { get; set; }
        public ErrorType ErrorType { get; set; }
        public string Message { get; set; }
        public Exception Exception { get; set; }
    }
}
