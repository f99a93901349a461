/*
 * Finds an image codec by format and holds a shared zoom flag.
 */
namespace Zenlelin.Services.Helpers
{
    using System.Drawing.Imaging;
    using System.Linq;

    using Zenlelin.Services.Constants;

    public class ImageCompressHelper
    {
        public static bool HasZoomed
        {
            get;
            set;
        }

        public static ImageCodecInfo GetEncoder(ImageFormat format)
        {
            // Matches on the format GUID and returns null when no decoder has it.
            return ImageCodecInfo.GetImageDecoders().FirstOrDefault(d => d.FormatID == format.Guid);
        }
    }
}
