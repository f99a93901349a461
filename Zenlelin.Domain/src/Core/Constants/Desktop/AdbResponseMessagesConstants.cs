/*
 * Holds fixed status strings for device command results; two texts match entries in the web
 * exception message constants word for word.
 */
namespace Zenlelin.Domain.Core.Constants.Desktop
{
    public class AdbResponseMessagesConstants
    {
        public const string Success = "Success";

        public const string InvalidCommand = "Invalid command";

        public const string FileNotDownloaded = "File was not downloaded";

        public const string Connected = "The device was successfully connected";

        public const string AlreadyConnected = "Device already connected";
    }
}
