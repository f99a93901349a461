/*
 * Maps the first_name and last_name JSON fields of an order's billing block.
 */
using Newtonsoft.Json;

namespace Zenlelin.Common.Domain.Models.Licensing
{
    public class Billing
    {
        [JsonProperty("first_name")]
        public string FirstName { get; set; }

        [JsonProperty("last_name")]
        public string LastName { get; set; }
    }
}
