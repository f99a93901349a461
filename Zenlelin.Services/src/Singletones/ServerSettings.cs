/*
 * Holds three boolean server flags, each read from and written to a JSON property of the same
 * name.
 */
using Newtonsoft.Json;

namespace Zenlelin.Services.Singletones
{
    public class ServerSettings
    {
        [JsonProperty(PropertyName = "IsHttps")]
        public bool IsHttps { get; set; }

        [JsonProperty(PropertyName = "IsMTls")]
        public bool IsMTls { get; set; }

        [JsonProperty(PropertyName = "IpChangerDisabled")]
        public bool IpChangerDisabled { get; set; }
    }
}
