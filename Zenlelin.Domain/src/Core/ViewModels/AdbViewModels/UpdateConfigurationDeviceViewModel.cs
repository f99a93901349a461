namespace Zenlelin.Domain.Core.ViewModels.AdbViewModels
{
    /// <summary>
    /// One device to reconfigure; DeviceKey is the text form of the device's key.
    /// </summary>
    public class UpdateConfigurationDeviceViewModel
    {
        public string IpAddress { get; set; }

        public string DeviceKey { get; set; }
    }
}
