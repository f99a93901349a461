/*
 * Describes a licensing API reply whose base Data field holds a list of MAC address strings. It
 * adds optional limits for displays, MACs and migrations, plus the allowed API functions.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Zenlelin.Common.Domain.Models.Licensing
{
    public class MACResponse : Response<IEnumerable<string>>
    {
        private string _productName;

        [JsonProperty("displays")]
        public int? MaxDisplaysCount { get; set; }

        [JsonProperty("version")]
        public string ProductName
        {
            get => _productName;
            set
            {
                // The literal "NULL" from the JSON "version" field becomes a real null. Example:
                // "NULL" is stored as null, while "Pro" is kept as "Pro".
                if (value == "NULL")
                {
                    _productName = null;
                    return;
                }
                _productName = value;
            }
        }

        [JsonProperty("mac_count")]
        public int? MaxMACsCount { get; set; }

        [JsonProperty("migrations")]
        public int? MaxMigrationsCount { get; set; }

        [JsonProperty("api_functions")]
        public List<string> AllowedFeatures { get; set; }

    }
}
