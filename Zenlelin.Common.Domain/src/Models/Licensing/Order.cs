/*
 * Holds an order id and its nested billing names, read from the JSON "id" and "billing" fields.
 */
using Newtonsoft.Json;

namespace Zenlelin.Common.Domain.Models.Licensing
{
    public class Order
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("billing")]
        public Billing Billing { get; set; }
    }
}
