namespace Zenlelin.Domain.Core.RealtimeInteraction.Notifications
{
    /// <summary>
    /// Pairs a machine's physical address with an IP address, both as plain strings.
    /// </summary>
    public class PhysicalAddressIpAddressViewModel
    {
        public string PhysicalAddress { get; set; }

        public string IpAddress { get; set; }
    }
}
