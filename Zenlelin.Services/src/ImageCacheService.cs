/*
 * Holds one process-wide map of image bytes keyed by physical address, screen id and screen index
 * joined with underscores. SetImage returns the key, so "AA", "3" and 0 give "AA_3_0".
 */
using System.Collections.Generic;

namespace Zenlelin.Services
{
    public class ImageCacheService : BaseSingleton<ImageCacheService>
    {
        /// <summary>
        /// A plain Dictionary; calls from more than one thread at once lock on it.
        /// </summary>
        private readonly Dictionary<string,byte[]> _dic = new Dictionary<string,byte[]>();

        public string SetImage(string physicalAddress, string screenId, int screenIndex, byte[] bmp)
        {
            var key = $"{physicalAddress}_{screenId}_{screenIndex}";
            // A null image is not stored, but its key is still returned; GetImage yields null for
            // unknown keys.
            if (bmp != null)
            {
                lock (_dic)
                {
                    _dic[key] = bmp;
                }
            }
            return key;
        }

        public byte[] GetImage(string key)
        {
            lock (_dic)
            {
                return _dic.ContainsKey(key) ? _dic[key] : null;
            }
        }

        protected override void Init()
        {

        }
    }
}
